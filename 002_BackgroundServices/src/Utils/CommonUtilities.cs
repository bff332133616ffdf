using System;
using System.Collections.Generic;
using System.Windows;
using BackgroundServices.Utils;

namespace BackgroundServices.Utils
{
    public class CommonUtilities
    {
        #region Private Members

        // Defined based on List from: http://www.microsoft.com/globaldev/reference/oslocversion.mspx
        // In your projects you can use the System.Globalization.CultureInfo directly
        // This list is used for WP7 
        private static HashSet<string> AllRightToLeftCultures = new HashSet<string>()
        {
            "AR",
            "HE",
            "UR",
            "FA",
            "SD",
            "SYR",
            "PS",
            "DV",
            "UG",
            "PRS",
            "KU",
            "AR-SA",
            "HE-IL",
            "UR-PK",
            "FA-IR",
            "SYR-SY",
            "PS-AF",
            "DV-MV",
            "UG-CN",
            "PRS-AF",
            "KU-ARAB-IQ",
            "AR-IQ",
            "PA-ARAB-PK",
            "SD-ARAB-PK",
            "QPS-PLOCM",
            "AR-EG",
            "AR-LY",
            "AR-DZ",
            "AR-MA",
            "AR-TN",
            "AR-OM",
            "AR-YE",
            "AR-SY",
            "AR-JO",
            "AR-LB",
            "AR-KW",
            "AR-AE",
            "AR-BH",
            "AR-QA",
            "PA-ARAB",
            "SD-ARAB",
            "KU-ARAB"
            };

        #endregion

        public static FlowDirection GetFlowDirection(string language)
        {
            // Names are compared upper-cased, so "ar-sa" matches "AR-SA". Only exact names in the
            // set count as right-to-left.
            if (string.IsNullOrWhiteSpace(language))
            {
                // If localLanguage is empty, set it to the current culture.
                language = System.Globalization.CultureInfo.CurrentCulture.Name;
            }

            // All right-to-left cultures are in the HashSet.
            // Check to see if currentCultureStr is right-to-left (RTL).
            if (!AllRightToLeftCultures.Contains(language.ToUpperInvariant()))
            {
                // The language is left-to-right, so set the FlowDirection to LeftToRight.
                return FlowDirection.LeftToRight;
            }
            else
            {
                // The language is right-to-left, so set the FlowDirection to RightToLeft.
                return FlowDirection.RightToLeft;
            }
        }

        /// <summary>
        /// Returns an empty string when there is no query string, the key is absent or it has no
        /// value. The first match wins, and values are not unescaped.
        /// </summary>
        public static string ExtractValueForKey(Uri uri, string param)
        {
            var uriString = uri.ToString();

            if (!uriString.Contains("?"))
            {
                return string.Empty;
            }

            var paramHavingValues = uriString.Split('?')[1];
            var paramPairTemp = paramHavingValues.Split('&');
            foreach (var pair in paramPairTemp)
            {
                var keyValue = pair.Split('=');
                if (keyValue[0].Equals(param))
                {
                    return keyValue.Length > 1 ? keyValue[1] : string.Empty;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// The collect, wait, collect sequence also frees objects that were only held alive by
        /// pending finalizers.
        /// </summary>
        public static void TryFreeMemory()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        /// <summary>
        /// Returns true once the last recorded success is more than 45 minutes old. A missing or
        /// unreadable entry gives false.
        /// </summary>
        public static bool CheckExitOnException()
        {
            try
            {
                DateTime lastSuccess = BackgroundCache.Instance.Get<DateTime>("LastSuccess");
                return ((DateTime.Now - lastSuccess) > TimeSpan.FromMinutes(45));
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
