/*
 * Holds shared settings as static members of one class: string properties that start empty and are
 * assigned at run time, integer module settings that start at 1, and fixed constants. Every reader
 * and writer shares the same values with no locking or validation, so a string read before
 * assignment is empty rather than null.
 */
using System;

namespace mivanor
{
    class sInfo
    {
        public static string strCSWhatsApp { get; set; } = string.Empty;
        public static string strCSCareline { get; set; } = string.Empty;
        public static string strMSHp1 { get; set; } = string.Empty;
        public static string strMSHp2 { get; set; } = string.Empty;
        public static string strMSHp1Name { get; set; } = string.Empty;
        public static string strMSHp2Name { get; set; } = string.Empty;
        public static string strMSEmail { get; set; } = string.Empty;
        public static string strMSBackground { get; set; } = string.Empty;
        public static string strMSMission { get; set; } = string.Empty;
        public static string strMSVision { get; set; } = string.Empty;
        public static string strMSSlogan { get; set; } = string.Empty;
        public static string strMSBizHours { get; set; } = string.Empty;
        public static string strMSServices { get; set; } = string.Empty;
        public static string strMainCompanyName { get; set; } = string.Empty;
        public static string strUrlIos { get; set; } = string.Empty;
        public static string strUrlAnd { get; set; } = string.Empty;
        public static string strUrlImg { get; set; } = string.Empty;
        public static string strUserId { get; set; } = string.Empty;
        /// <summary>
        /// Each of the four module settings starts at 1, and nothing here limits which values may
        /// be stored.
        /// </summary>
        public static int NavigationModule { get; set; } = 1;
        public static int ProductModule { get; set; } = 1;
        public static int CartModule { get; set; } = 1;
        public static int OrderSubmissionModule { get; set; } = 1;
        /// <summary>
        /// These are const, so their values are compiled into calling code, and changing one
        /// requires rebuilding every assembly that uses it.
        /// </summary>
        public const string strCCode = "G0001";
        public const string strMercId = "MERCHANT_ID";
        public const string strMethod = "merc_midhid";
        public const string strMercHid = "MERCHANT_HID";
        public const string strRemark = "MERCHANT_ID";
        public const Boolean IsLoginRequired = true; 
    }
}
