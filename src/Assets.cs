/*
 * Loads the asset bundle kept beside the plugin file, once, and takes the Triple Tap icon from it
 * for the skill definitions.
 */
using System.IO;
using UnityEngine;

namespace FlavoredCommando
{
    public static class Assets
    {
        public static AssetBundle assetBundle;
        public const string bundleName = "flavoredcommando";
		public static Sprite tripleTapIcon;
		public static Sprite headshotIcon;
		public static string AssetBundlePath
        {
            get
            {
                // Reads PInfo, so Awake must set it before calling PopulateAssets.
                return Path.Combine(Path.GetDirectoryName(FlavoredCommando.PInfo.Location), bundleName);
            }
        }

        public static void PopulateAssets()
        {
            if (assetBundle == null)
            {
                assetBundle = AssetBundle.LoadFromFile(AssetBundlePath);
            }
			tripleTapIcon = assetBundle.LoadAsset<Sprite>("tripleTapIconAlt.png");
		}

    }
}
