// Stand-in for the AdMob plug-in (namespace admob): only the standard banner size, 320 x 50 dp.
// The app shows no ads.
namespace admob {
    public class AdSize {
        public int Width, Height;
        public static readonly AdSize Banner = new AdSize { Width = 320, Height = 50 };
    }
}
