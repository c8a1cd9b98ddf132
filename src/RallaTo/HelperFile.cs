/*
 * Loads a TextAsset from Resources by path and returns either its text or its raw bytes; a missing
 * asset gives an empty string or null.
 */
using UnityEngine;

namespace RallaTo
{
    public static class HelperFile
    {
        public static string getTextFileFromResource(string filename)
        {
            TextAsset asset = Resources.Load<TextAsset>(filename);

            if (asset != null)
            {
                return asset.text;
            }

            return string.Empty;
        }

        public static byte[] getBinaryFromResource(string filename)
        {
            TextAsset asset = Resources.Load<TextAsset>(filename);

            if (asset != null)
            {
                return asset.bytes;
            }

            return null;
        }

    }
}
