/*
 * Polls Input.deviceOrientation each frame and, on a change, calls every listener added through
 * the static method, which needs Awake to have set the instance first.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Watches the device's orientation each frame and calls every listener when it changes.
/// </summary>
public class orientationManager : MonoBehaviour {
    static orientationManager instance;

    private List<Action> listeners = new List<Action>();
    private DeviceOrientation last_orientation;

    void Awake() {
        instance = this;
        last_orientation = Input.deviceOrientation;
    }

    public static void AddOrientationChangeListener(Action _listener) {
        instance.listeners.Add(_listener);
    }

    void Update() {
        if (Input.deviceOrientation != last_orientation) {
            last_orientation = Input.deviceOrientation;
            // The copy lets a listener add another listener without breaking this loop.
            foreach (var _listener in listeners.ToArray()) {
                _listener();
            }
        }
    }
}
