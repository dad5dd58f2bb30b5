/*
 * Represents one downloadable ad whose metadata comes entirely from its server file name, and
 * tracks whether that ad is valid, downloaded and loaded. FromImageFilePath builds an instance
 * from a path. DetermineAdValidity sets isValid from the date window, and DetermineAdStatus then
 * refreshes isDownloaded from the local file and returns that flag. A loader reports progress
 * through OnLoadingBegin and OnLoaded, which stores the texture. Local files sit under
 * TorlaraLocalPaths.hermesDirectory, so that class must be initialised before LocalPath or
 * DetermineAdStatus are used.
 */
using WelroRo.Local;
using WelroRo.Utils;
using System;
using System.IO;
using UnityEngine;

namespace WelroRo.Ads
{
    internal class TorlaraAd
    {
        // Server fields
        string serverPath;
        string fileName;
        int id;
        DateTime startDate;
        DateTime endDate;
        int frequencyCap;
        string campaignName;
        Texture2D _texture;
        Shader unlitShader;
        Shader litShader;

        // Extra fields

        TorlaraAdTextureType textureType;
        /// <summary>
        /// isValid is computed only by DetermineAdValidity or copied from another ad;
        /// DetermineAdStatus reads it but never computes it.
        /// </summary>
        bool isValid;
        bool isDownloaded;
        bool isLoaded;
        bool isLoading;

        WelroRo.Utils.Task setToDownloadTask;

        private TorlaraAd()
        {

        }

        /// <summary>
        /// Copies the parsed metadata, the status flags and the texture reference, so both ads
        /// point to the same Texture2D; the shader fields are not copied and start unset.
        /// </summary>
        public TorlaraAd(TorlaraAd ad)
        {
            serverPath = ad.serverPath;
            fileName = ad.fileName;
            id = ad.id;
            startDate = ad.startDate;
            endDate = ad.endDate;
            frequencyCap = ad.frequencyCap;
            campaignName = ad.campaignName;
            _texture = ad._texture;
            isValid = ad.IsValid;
            isDownloaded = ad.isDownloaded;
            isLoaded = ad.isLoaded;
            isLoading = ad.isLoading;
            textureType = ad.textureType;
        }

        /// <summary>
        /// Expects the last '/' segment to be id_start_end_cap_campaign: 'ads/3_S_E_2_summer.png'
        /// gives id 3, dates converted from S and E by TorlaraTime.ToHumanTime, cap 2 and campaign
        /// 'summer.png'. Segments after the fifth are ignored. Fewer than five segments throws
        /// IndexOutOfRangeException, and a non-numeric id or cap makes int.Parse throw
        /// FormatException. textureType is not set here, so it keeps its default, Opaque.
        /// </summary>
        public static TorlaraAd FromImageFilePath(string serverPath)
        {
            TorlaraAd ad = new TorlaraAd();
            String[] pathParts = serverPath.Split('/');


            ad.serverPath = serverPath;
            // A path with no '/' yields the whole string as the file name.
            ad.fileName = pathParts[pathParts.Length - 1];

            String[] nameParts = ad.fileName.Split('_');

            ad.id = int.Parse(nameParts[0]);
            ad.startDate = TorlaraTime.ToHumanTime(nameParts[1]);
            ad.endDate = TorlaraTime.ToHumanTime(nameParts[2]);
            ad.frequencyCap = int.Parse(nameParts[3]);
            ad.campaignName = nameParts[4];

            return ad;
        }

        /// <summary>
        /// Takes the first shader that Shader.Find locates from each fallback list for the current
        /// texture type and stores it as the unlit or lit choice. When no name matches, Shader.Find
        /// returns null and the field keeps its earlier value. The transparent branch returns as
        /// soon as a lit shader is found, which only skips the remaining lookups.
        /// </summary>
        [Obsolete]
        public void SetupShader()
        {
            TorlaraConsole.Log("Shader");
            if (textureType == TorlaraAdTextureType.Opaque)
            {
                Shader unlit;
                if ((unlit = Shader.Find("Unlit/Texture")) != null)
                {
                    unlitShader = unlit;
                }
                else if ((unlit = Shader.Find("Legacy/Unlit/Texture")) != null)
                {
                    unlitShader = unlit;
                }
                else if ((unlit = Shader.Find("Legacy Shaders/Unlit/Texture")) != null)
                {
                    unlitShader = unlit;
                }

                Shader lit;
                if ((lit = Shader.Find("Diffuse")) != null)
                {
                    litShader = lit;
                }


            }
            else
            {
                Shader unlit;
                if ((unlit = Shader.Find("Unlit/Transparent")) != null)
                {
                    unlitShader = unlit;
                }
                else if ((unlit = Shader.Find("Legacy/Unlit/Transparent")) != null)
                {
                    unlitShader = unlit;
                }
                else if ((unlit = Shader.Find("Legacy Shaders/Unlit/Transparent")) != null)
                {
                    unlitShader = unlit;
                }

                Shader lit;
                if ((lit = Shader.Find("Legacy Shaders/Transparent/Diffuse")) != null)
                {
                    litShader = lit;
                    return;
                }
                else if ((lit = Shader.Find("Legacy Shaders/Diffuse/Transparent")) != null)
                {
                    litShader = lit;
                    return;
                }
                else if ((lit = Shader.Find("Transparent/Diffuse")) != null)
                {
                    litShader = lit;
                    return;
                }
                else if ((lit = Shader.Find("Diffuse/Transparent")) != null)
                {
                    litShader = lit;
                    return;
                }

            }


        }

        /// <summary>
        /// Two ads match when campaign name, file name and both dates are equal; id and frequency
        /// cap are not compared. This overload does not override object.Equals, so collections that
        /// use default equality do not call it. A null argument throws NullReferenceException.
        /// </summary>
        public bool Equals(TorlaraAd otherAd)
        {
            if (this.campaignName != otherAd.campaignName)
            {
                return false;
            }
            if (this.fileName != otherAd.fileName)
            {
                return false;
            }
            if (this.startDate != otherAd.startDate)
            {
                return false;
            }
            if (this.endDate != otherAd.endDate)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets isDownloaded from whether a file exists at LocalPath and clears isLoaded on every
        /// call. It returns the isValid value from the last DetermineAdValidity call, or false if
        /// that method was never called.
        /// </summary>
        public bool DetermineAdStatus()
        {
            {
                isDownloaded = false;
                if (IsAdFileDownloaded())
                {
                    isDownloaded = true;
                }
                isLoaded = false;
                if (!isValid)
                {
                    return false;
                }
                return true;
            }

        }

        /// <summary>
        /// Valid only while the current UTC time lies within the start and end dates from the file
        /// name, using TorlaraTime's range rule.
        /// </summary>
        public bool DetermineAdValidity()
        {
            // Resetting first means an ad that was valid turns invalid once the current time
            // leaves its window.
            isValid = false;
            if (WelroRo.Utils.TorlaraTime.IsDateInRange(DateTime.UtcNow, startDate, endDate))
            {
                isValid = true;
            }
            return isValid;
        }

        /// <summary>
        /// Sets the flag without checking the disk; the next DetermineAdStatus call replaces it
        /// with the result of File.Exists.
        /// </summary>
        public void OnDownloaded()
        {
            isDownloaded = true;
        }

        /// <summary>
        /// Opens the loading state. IsLoading stays true until OnLoaded is called.
        /// </summary>
        public void OnLoadingBegin()
        {
            isLoading = true;
            isLoaded = false;
        }

        /// <summary>
        /// Closes the loading state and keeps the given texture reference. A null texture still
        /// marks the ad as loaded.
        /// </summary>
        public void OnLoaded(Texture2D texture)
        {
            isLoading = false;
            isLoaded = true;
            this._texture = texture;
        }

        public override string ToString()
        {
            return "Server path: " + serverPath + " \n" +
                    "File name : " + FileName + " \n" +
                    "Is Valid : " + isValid.ToString() + "\n" +
                    "ID : " + id.ToString() + " \n" +
                    "Start date : " + startDate.ToString() + " \n" +
                    "End date: " + endDate.ToString() + " \n" +
                    "Frequency cap : " + frequencyCap.ToString() + " \n" +
                    "Campaign name : " + campaignName + " \n" +
                    "Texture Type : " + textureType.ToString();
        }

        public String ServerPath
        {
            get { return serverPath; }
        }
        public String FileName
        {
            get { return fileName; }
        }

        public int ID
        {
            get { return id; }
        }

        /// <summary>
        /// The id minus one, so id 3 gives 2 and id 0 gives -1.
        /// </summary>
        public int Index
        {
            get
            {
                return id - 1;
            }
        }

        public DateTime StartDate
        {
            get { return startDate; }
        }

        public DateTime EndDate
        {
            get { return endDate; }
        }

        public String CampaignName
        {
            get { return campaignName; }
        }

        /// <summary>
        /// Setting the texture here changes neither isLoaded nor isLoading, unlike OnLoaded.
        /// </summary>
        public Texture2D _Texture
        {
            get
            {
                return _texture;
            }
            set
            {
                _texture = value;
            }
        }


        /// <summary>
        /// This depends on TorlaraLocalPaths having been initialised; until then hermesDirectory
        /// is null and the path is only the file name.
        /// </summary>
        public String LocalPath
        {
            get { return WelroRo.Local.TorlaraLocalPaths.hermesDirectory + fileName; }
        }

        /// <summary>
        /// File.Exists returns false, rather than throwing, for null, empty or inaccessible paths.
        /// </summary>
        private bool IsAdFileDownloaded()
        {
            if (File.Exists(LocalPath))
            {
                return true;
            }
            return false;
        }
        public bool IsValid
        {
            get { return isValid; }
        }


        public bool IsDownloaded
        {
            get { return isDownloaded; }
        }

        public bool IsLoaded
        {
            get { return isLoaded; }
        }

        public bool IsLoading
        {
            get { return isLoading; }
        }

        public TorlaraAdTextureType TextureType
        {
            get { return textureType; }
        }

        /// <summary>
        /// Null until SetupShader finds a matching shader.
        /// </summary>
        public Shader UnlitShader
        {
            get { return unlitShader; }
        }

        public Shader LitShader
        {
            get { return litShader; }
        }
    }

    /// <summary>
    /// Lifecycle labels for an ad. TorlaraAd itself tracks these states with separate boolean
    /// flags, not with this enum.
    /// </summary>
    internal enum TorlaraAdStatus
    {
        Expired,
        Valid,
        Downloaded,
        Cached
    }
}
