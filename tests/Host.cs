/*
 * Drives the app for the tests. A module initializer points http_proxy at a free loopback port and
 * fixes the invariant culture before any test runs. start builds the scene on a new temporary
 * folder, or on a given one to act as a restart; run feeds commands to Program.Do and returns
 * their console output; food writes rows straight to the database. Tests share static state here
 * and in the console, so the assembly attribute runs them one at a time.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts the scene that example/ builds, on a fresh data folder.</summary>
static class Host {
    /// <summary>The app's requests go through a proxy on loopback; the surprise-link test starts the web service there.</summary>
    public static readonly int proxy_port = free_port();

    [ModuleInitializer]
    internal static void init() {
        // Set before any test builds the app, so every request it makes goes to the loopback port.
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + proxy_port);
        CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
    }

    /// <summary>
    /// Port 0 lets the OS choose a free port; the listener is stopped so the web service can bind
    /// it later.
    /// </summary>
    static int free_port() {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Folder of the last start; passing it back to start reuses its data.
    /// </summary>
    public static string dir;

    public static void start(bool tutorials_done = true, string folder = null) {
        dir = folder ?? Directory.CreateTempSubdirectory("lisping_").FullName;
        Application.persistentDataPath = dir;
        // Only true sets the flags; false leaves them as they are.
        if (tutorials_done) {
            mr.is_main_tutorial_done = 1;
            mr.is_tutorial_done = 1;
        }
        Program.Build(dir);
        // Half a second of game time lets start-up work finish before the test checks anything.
        Engine.RunSeconds(0.5f);
    }

    /// <summary>Runs typed commands; returns what the program printed.</summary>
    public static string run(params string[] commands) {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try {
            foreach (var command in commands) Program.Do(command);
        }
        finally {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    public static GameObject find(string name) { return Program.find(name); }
    public static T get<T>(string name) { return find(name).GetComponent<T>(); }
    public static string text(string name) { return get<UnityEngine.UI.Text>(name).text; }

    /// <summary>A stored food; photo i is 1 x (2 + i) pixels.</summary>
    public static mr.MRFood food(string name, bool treasure = true, int photos = 0, int main = -1) {
        var food = new mr.MRFood { food_name = name, food_description = "", is_treasure = treasure, created_time = DateTime.Now };
        dataService.db.Insert(food);
        for (int i = 0; i < photos; i++) {
            dataService.db.Insert(new mr.MRPhoto { food_id = food.id, img_width = 1, img_height = 2 + i, food_img_byte = new byte[(2 + i) * 4], is_main = i == main });
        }
        return food;
    }

    public static readonly string photo = Path.Combine(AppContext.BaseDirectory, "photo.png");
}
