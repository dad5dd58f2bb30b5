/*
 * Builds the local folder layout under Unity's persistentDataPath for one game and makes sure
 * those folders exist. The paths are static fields that Init fills once. Readers such as TorlaraAd
 * and Offline use them directly, so EnsureLocalStructure must run before any path is used.
 */
using System;
using System.IO;
using UnityEngine;
namespace WelroRo.Local {
    internal class TorlaraLocalPaths {
        public static String mainDirectory;
        public static String torlaraDirectory;
        public static String hermesDirectory;
        public static String prophetDirectory;
        public static String stubServerDirectory;
        public static String dataPath;
        public static String logPath;

        static bool isInit;

        /// <summary>
        /// Init runs only on the first call. A later call with a different gameID still uses the
        /// first game's paths and only re-creates missing folders.
        /// </summary>
        public static void EnsureLocalStructure(string gameID) {
            if (!isInit) {
                Init(gameID);
            }
            EnsureDirectory(torlaraDirectory);
            EnsureDirectory(hermesDirectory);
            EnsureDirectory(prophetDirectory);
        }

        /// <summary>
        /// Directory.CreateDirectory also creates any missing parent folders.
        /// </summary>
        static void EnsureDirectory(string directoryPath) {
            if (!Directory.Exists(directoryPath)) {
                Directory.CreateDirectory(directoryPath);
            }
        }

        /// <summary>
        /// Layout: persistentDataPath/gameID/torlara/ with hermes (ad files) and prophet (session
        /// data, gameID.txt) folders beneath it. stubServer is named but not created here.
        /// </summary>
        static void Init(string gameID) {
            // With gameID 'g', dataPath becomes persistentDataPath + '/g/torlara/prophet/g.txt'
            // and logPath becomes persistentDataPath + '/g/torlara/logs.txt'.
            mainDirectory = Application.persistentDataPath + "/";
            torlaraDirectory = mainDirectory + gameID + "/torlara/";
            hermesDirectory = torlaraDirectory + "hermes/";
            prophetDirectory = torlaraDirectory + "prophet/";
            stubServerDirectory = torlaraDirectory + "stubServer/";
            dataPath = prophetDirectory + gameID + ".txt";
            logPath = torlaraDirectory + "logs.txt";
            isInit = true;
        }
    }





}
