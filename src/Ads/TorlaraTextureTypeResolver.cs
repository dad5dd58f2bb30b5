/*
 * Maps an image file name's extension to a texture type: jpg and jpeg give Opaque, and everything
 * else, png and tga included, gives Transparent.
 */
using System;
using UnityEngine;

namespace WelroRo.Ads {
    [System.Obsolete]
    internal class TorlaraTextureTypeResolver {
        public static TorlaraAdTextureType FromFileName(string fileName) {
            String[] fileNameSplit = fileName.Split('.');
            // Only the text between the first and second dot is checked, so 'ad.v2.jpg' gives 'v2'
            // and falls through to Transparent. Matching is case-sensitive, so 'JPG' also gives
            // Transparent. A name with no dot throws IndexOutOfRangeException.
            switch (fileNameSplit[1]) {
                case "jpg":
                    return TorlaraAdTextureType.Opaque;
                case "jpeg":
                    return TorlaraAdTextureType.Opaque;
                case "png":
                    return TorlaraAdTextureType.Transparent;
                case "tga":
                    return TorlaraAdTextureType.Transparent;
                default:
                    return TorlaraAdTextureType.Transparent;
            }
        }
    }
}
