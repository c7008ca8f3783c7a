/*
 * Keeps all client state for one server session in static properties and provides the methods that
 * turn that state into a request and load the reply back into it. trLoadDefaultVariable resets the
 * fields. A caller then sets strAction and the fields it needs, and calls trSendToG1Server. That
 * method builds a pipe-joined key:value payload with trPreparePostData, has trWebPost base64-wrap
 * it and post it through trSendPostAct, and then hands the decoded reply to a parser chosen by
 * strAction. The parser writes either into the profile fields or into strListData. Every request
 * reads its inputs from these shared statics and writes its results back to them, so set fields
 * just before a call and read results just after it. Separate helpers convert base64 images, check
 * base64 text and build order ids.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Collections.Generic;
using System.Threading.Tasks;
using mivanor.AppResources;
using mivanor.Class;
using mivanor.Pages;
using Xamarin.Forms;

namespace vellaNixCore
{
    /// <summary>
    /// Every member is static, so a value set by one page stays in effect for every later request
    /// until one of the trLoadDefault methods clears it.
    /// </summary>
    class vellaNixCore
    {
        // String Variables
        public static string strOutput { get; set; }
        /// <summary>
        /// trSendToG1Server, trWebPost and trParseWebReturnData each declare a local or parameter
        /// with this name or with the name strOutput, so none of them reads or writes these
        /// properties; here only trLoadDefaultVariable touches them.
        /// </summary>
        public static string strInput { get; set; }
        /// <summary>
        /// trParseDataToList and trParseProductDataToList take a parameter with this name, so their
        /// assignments change the parameter and never this property.
        /// </summary>
        public static string strReturn { get; set; }
        /// <summary>
        /// Receives the records parsed from list replies. It must be non-null before any
        /// product-list action, because trSendToG1Server calls Clear on it; trLoadDefaultVariable
        /// creates it. trParseDataToList swaps in a new list, while trParseProductDataToList fills
        /// the existing one, so a reference held from earlier may or may not see new data.
        /// </summary>
        public static List<string> strListData { get; set; }
        /// <summary>
        /// Filled by trLoadDefaultActions; nothing in this class compares strAction against it
        /// before sending.
        /// </summary>
        public static List<string> strListAction { get; set; }

        public static Dictionary<string, HomeCategoryCol> SplashCategory = new Dictionary<string, HomeCategoryCol>();


        public static List<string> SplashCategoryL { get; set; } = new List<string>();

        // G1 User Access
        public static string strG1PosUserId { get; set; }
        /// <summary>
        /// trLoadDefaultG1Access clears these, but trPreparePostData never puts them into a
        /// request.
        /// </summary>
        public static string strG1PosUserName { get; set; }
        public static string strG1PosUserPass { get; set; }
        public static string strG1PosUserLevel { get; set; }

        // E-Wallet
        public static Dictionary<string, clsG1Wallet> dicWallet = new Dictionary<string, clsG1Wallet>();
        /// <summary>
        /// Created once when the type loads; no trLoadDefault method clears them, so their entries
        /// outlive a variable reset.
        /// </summary>
        public static Dictionary<string, clsG1AdvItem> dicBanner = new Dictionary<string, clsG1AdvItem>();
        public static Dictionary<string, clsG1AdvItem> dicPromo = new Dictionary<string, clsG1AdvItem>();
        public static Dictionary<string, clsG1AdvItem> dicShop = new Dictionary<string, clsG1AdvItem>();
        public static Dictionary<string, clsG1AdvItem> dicMenu = new Dictionary<string, clsG1AdvItem>();
        public static Dictionary<string, clsCompInfo> dicComInfo = new Dictionary<string, clsCompInfo>();
        public static Dictionary<string, clsLicInfo> dicLicInfo = new Dictionary<string, clsLicInfo>();
        public static Dictionary<string, Photo> dicPhoto = new Dictionary<string, Photo>();

        public static string strKeyEpay { get; set; }
        public static string strProAccount { get; set; } = string.Empty;
        public static List<string> dicG1MkeyEacc_EW { get; set; } = new List<string>();
        public static List<string> dicG1MkeyEacc_CC { get; set; } = new List<string>();
        public static List<string> dicG1MkeyEacc_WebF { get; set; } = new List<string>();


        /// <summary>
        /// Starts at 0, which is not a named HttpStatusCode value. In this class only
        /// _trSendPostAct sets it, so a call through trSendPostAct leaves whatever value the
        /// previous call stored.
        /// </summary>
        public static HttpStatusCode httpStatusCode { get; set; } = 0;
        /// <summary>
        /// trSendPostAct writes the raw exception message here while its callers see only generic
        /// text. A successful request does not clear it, so it can hold a message from an earlier
        /// failure.
        /// </summary>
        public static string strReqErr { get; set; } = string.Empty;

        public static char[] sep = new char[] { '\n' };


        // Server Urls  --
        // G1_SERVER: the server's base, read once. The default is reached over HTTPS, so the
        // credentials and profile data in each request are not sent in the clear.
        public static string strServerBase = Environment.GetEnvironmentVariable("G1_SERVER") ?? "https://server.example";
        /// <summary>
        /// Static field initializers run in the order they appear in the text, so strServerBase
        /// must stay above every URL built from it. If it were moved below, it would still be null
        /// at this point, concatenation would treat it as empty, and these URLs would become bare
        /// paths such as "/cgi-bin/".
        /// </summary>
        public static string strServerUrl = strServerBase + "/cgi-bin/";
        /// <summary>
        /// The single endpoint that trSendToG1Server posts every action to; the action itself
        /// travels inside the payload as "act".
        /// </summary>
        public static string strUrl = strServerUrl + "dstCloudsCore20.cgi";
        public static string strUrlDateTime = strServerUrl + "getServerTime.cgi";

        public static string strUrlNews = "http://news.example/";

        public static string strUrlApp = "http://download.example/download/demo/oneSales/";
        /// <summary>
        /// Built from strUrlApp, so the same text-order rule applies to these four download URLs.
        /// </summary>
        public static string strUrlAppApk = strUrlApp + "oneSales.apk";
        public static string strUrlAppIpa = strUrlApp + "oneSales.ipa";
        public static string strUrlAppPhotoApk = strUrlApp + "oneSalesApk.png";
        public static string strUrlAppPhotoIpa = strUrlApp + "oneSalesIpa.png";

        /// <summary>
        /// The payment page and the confirm script also come from strServerBase and strServerUrl,
        /// so a G1_SERVER override moves them along with the main endpoint.
        /// </summary>
        public static string strUrlPayment = strServerBase + "/g1PayGateway.html";
        public static string strUrlPaymentCGI = strServerUrl + "g1PayConfirm.cgi";
        public static string strSyncProdListAfterSaved = "no";
        public static string strLoadStartupNews { get; set; } = "yes";



        // Posting Variables

        public static string strMode { get; set; }
        public static string strCCode { get; set; }
        public static string strMethod { get; set; }
        public static string strAction { get; set; }
        /// <summary>
        /// trPreparePostData tests these merchant fields with .Length rather than IsNullOrEmpty, so
        /// they must never be null when a request is built; trLoadDefaultG1Access sets them to
        /// empty strings.
        /// </summary>
        public static string strMercId { get; set; }
        public static string strMercPass { get; set; }
        public static string strMercHid { get; set; }

        /// <summary>
        /// For the user fields and every later field, trPreparePostData skips both null and empty
        /// values, so clearing a field to either one leaves its key out of the request.
        /// </summary>
        public static string strUserId { get; set; }
        public static string strUserPass { get; set; }
        public static string strUserHid { get; set; }
        public static string strUserRfid { get; set; }
        public static string strUserIc { get; set; }
        public static string strUserSn { get; set; }
        public static string strUserG1No { get; set; }

        /// <summary>
        /// trLoadDefaultG1Pay resets these. trPreparePostData sends any non-empty value whatever
        /// the action, so an amount left over from one payment goes out with the next request
        /// unless it is reset first.
        /// </summary>
        public static string strPItem { get; set; }
        public static string strAmount { get; set; }
        public static string strGps { get; set; }
        public static string strRemark { get; set; }

        /// <summary>
        /// On the wire several profile fields use keys that differ from the property names, for
        /// example strPostCode as "addPostCode" and strCity as "addCity". trParseWebReturnData maps
        /// the same keys back.
        /// </summary>
        public static string strNameFirst { get; set; }
        public static string strNameMiddle { get; set; }
        public static string strNameLast { get; set; }
        public static string strAgentIc { get; set; }
        public static string strGender { get; set; }
        public static string strMarriedStatus { get; set; }

        public static string strAddLine1 { get; set; }
        public static string strAddLine2 { get; set; }
        public static string strPostCode { get; set; }
        public static string strCity { get; set; }
        public static string strState { get; set; }
        public static string strCountry { get; set; }

        public static string strEmail { get; set; }
        public static string strHp1 { get; set; }
        public static string strHp2 { get; set; }
        public static string strTel { get; set; }
        public static string strWhatsapp { get; set; }
        public static string strWechat { get; set; }
        public static string strMessenger { get; set; }


        public static string strLicenseNo { get; set; }
        public static string strCarType { get; set; }
        public static string strCarNo { get; set; }

        public static string strBankName { get; set; }
        public static string strBankAccName { get; set; }
        public static string strBankAccNo { get; set; }

        public static string strPhotoAgent { get; set; }
        public static string strPhotoQr { get; set; }
        public static string strPhotoIc { get; set; }

        public static string strCompany { get; set; }
        public static string strRegNo { get; set; }
        /// <summary>
        /// The company address goes out under the keys "addCLine1", "addCLine2", "addCPostCode",
        /// "addCCity", "addCState" and "addCCountry", kept apart from the personal "addLine" keys.
        /// </summary>
        public static string strCAddLine1 { get; set; }
        public static string strCAddLine2 { get; set; }
        public static string strCPostCode { get; set; }
        public static string strCCity { get; set; }
        public static string strCState { get; set; }
        public static string strCCountry { get; set; }

        public static string strAgentId { get; set; }
        public static string strAgentPass { get; set; }
        public static string strAgentCardNo { get; set; }
        public static string strAgentRfid { get; set; }
        /// <summary>
        /// Sent and parsed under the key "agentG1No", not "agentG1Code".
        /// </summary>
        public static string strAgentG1Code { get; set; }
        public static string strAgentStatus { get; set; }
        public static string strAgentGroup { get; set; }
        public static string strAgentHid { get; set; }
        public static string strReferBy { get; set; }
        public static string strApproveBy { get; set; }
        public static string strRef3 { get; set; }
        public static string strPoiName { get; set; }

        /// <summary>
        /// No trLoadDefault method resets these check-in flags or GPS strings, so they keep their
        /// values across trLoadDefaultVariable.
        /// </summary>
        public static bool boolChkIn { get; set; }
        public static bool boolChkOut { get; set; }
        public static string strChkInGps { get; set; }
        public static string strChkOutGps { get; set; }
        public static string strGpsCoorNow { get; set; }
        public static bool boolGeoCoorReady { get; set; }


        // Return Variables
        public static string strItem { get; set; }
        /// <summary>
        /// No send or parse method in this class writes these return fields, and
        /// trLoadDefaultVariable does not reset them.
        /// </summary>
        public static string strHidUser { get; set; }
        public static string strUser { get; set; }
        public static string strUserInfo { get; set; }
        public static string strPass { get; set; }
        public static string strBalance { get; set; }
        public static string strLevel { get; set; }
        public static string strHP { get; set; }

        public static int intPropListCur { get; set; }
        public static List<string> strPropList { get; set; }

        public static List<string> strContactList { get; set; }
        

        // Return data
        public static string strPId { get; set; }
        /// <summary>
        /// trLoadDefaultG1Product clears these product fields. trPreparePostData does not send
        /// them, and the product parsers store each record as a raw string in strListData instead
        /// of filling them.
        /// </summary>
        public static string strPCode { get; set; }
        public static string strPName { get; set; }
        public static string strPDesc { get; set; }
        public static string strPCategory { get; set; }
        public static string strPVendor { get; set; }
        public static string strPPrice { get; set; }
        public static string strPPoint { get; set; }
        public static string strPCost { get; set; }
        public static string strPNow { get; set; }
        public static string strPMax { get; set; }
        public static string strPMin { get; set; }
        public static string strPPrinter { get; set; }
        public static string strPStatus { get; set; }
        public static string strPOwner { get; set; }
        public static string strPCompatible { get; set; }
        public static string strPDateTime { get; set; }
        public static string strPPhoto { get; set; }

        public static string strPDisc { get; set; }
        public static string strPDiscEn { get; set; }
        public static string strPTaxType { get; set; }
        public static string strPTaxIncl { get; set; }
        public static string strPPriceL1 { get; set; }
        public static string strPPriceL2 { get; set; }
        public static string strPPriceL3 { get; set; }
        public static string strPPriceL4 { get; set; }
        public static string strPPriceL5 { get; set; }
        public static string strPPromo { get; set; }
        public static string strPPromoRate { get; set; }
        public static string strPQtyType { get; set; }
        public static string strPMaster { get; set; }
        public static string strPSubset { get; set; }

        public static string strPCoorX { get; set; }
        public static string strPCoorY { get; set; }
        public static string strPCoorZ { get; set; }
        public static string strPCoorR { get; set; }
        public static string strPCoorC { get; set; }
        public static string strPCoorName { get; set; }

        public static string strPVarType1 { get; set; }
        public static string strPVarType2 { get; set; }
        public static string strPVarType3 { get; set; }
        public static string strPVarType4 { get; set; }
        public static string strPVarType5 { get; set; }

        public static string strPMisc1 { get; set; }
        public static string strPMisc2 { get; set; }
        public static string strPMisc3 { get; set; }
        public static string strPMisc4 { get; set; }
        public static string strPMisc5 { get; set; }

        public static string strPBarCode { get; set; }
        public static string strPSerialList { get; set; }
        public static string strPBatchList { get; set; }
        public static string strPExpiredList { get; set; }


        public static string strTopBarColour = "#1B3147";
        public static string strSchoolUrl = "";
        

        /// <summary>
        /// Must run before the first request. It gives strListData a list that trSendToG1Server can
        /// Clear, and it sets the merchant fields that trPreparePostData reads with .Length to
        /// empty strings. strPropList and strContactList get new lists rather than being cleared,
        /// so code still holding the old lists keeps the old data.
        /// </summary>
        public static void trLoadDefaultVariable()
        {
            strInput = string.Empty;
            strOutput = string.Empty;
            strListData = new List<string>();
            // trLoadDefaultG1Profile and trLoadDefaultG1Pay both reset strRemark and strGps, so
            // the order of these calls does not change the result.
            trLoadDefaultG1Access();
            trLoadDefaultG1Profile();
            trLoadDefaultG1Pay();
            trLoadDefaultActions();
            trLoadDefaultG1Product();

            strPropList = new List<string>();
            strContactList = new List<string>();
            
            return;
        }

        /// <summary>
        /// Clears routing and credentials. After this call strAction is empty, so a request sent
        /// without setting it again carries "act:" with no value.
        /// </summary>
        public static void trLoadDefaultG1Access()
        {
            strMode = string.Empty;
            strCCode = string.Empty;
            strMethod = string.Empty;
            strAction = string.Empty;
            strMercId = string.Empty;
            strMercPass = string.Empty;
            strMercHid = string.Empty;

            strUserId = string.Empty;
            strUserPass = string.Empty;
            strUserHid = string.Empty;
            strUserRfid = string.Empty;
            strUserIc = string.Empty;
            strUserSn = string.Empty;
            strUserG1No = string.Empty;

            strG1PosUserId = string.Empty;
            strG1PosUserName = string.Empty;
            strG1PosUserPass = string.Empty;
            strG1PosUserLevel = string.Empty;

            return;
        }


        /// <summary>
        /// Clears the agent profile and company fields together with strRemark, strGps and
        /// strPoiName. Any of these that still held a value would otherwise be sent with the next
        /// request.
        /// </summary>
        public static void trLoadDefaultG1Profile()
        {
            strNameFirst = string.Empty;
            strNameMiddle = string.Empty;
            strNameLast= string.Empty;
            strAgentIc = string.Empty;
            strGender = string.Empty;
            strMarriedStatus = string.Empty;

            strAddLine1 = string.Empty;
            strAddLine2 = string.Empty;
            strPostCode = string.Empty;
            strState = string.Empty;
            strCity= string.Empty;
            strCountry = string.Empty;

            strEmail= string.Empty;
            strHp1 = string.Empty;
            strHp2 = string.Empty;
            strTel = string.Empty;
            strWhatsapp = string.Empty;
            strWechat = string.Empty;
            strMessenger = string.Empty;

            strLicenseNo = string.Empty;
            strCarType = string.Empty;
            strCarNo = string.Empty;

            strBankName = string.Empty;
            strBankAccName = string.Empty;
            strBankAccNo = string.Empty;
            strPhotoAgent = string.Empty;
            strPhotoQr = string.Empty;
            strPhotoIc = string.Empty;

            strCompany = string.Empty;
            strRegNo = string.Empty;
            strCAddLine1 = string.Empty;
            strCAddLine2 = string.Empty;
            strCPostCode = string.Empty;
            strCCity = string.Empty;
            strCState = string.Empty;
            strCCountry = string.Empty;

            strAgentId = string.Empty;
            strAgentPass = string.Empty;
            strAgentCardNo = string.Empty;
            strAgentRfid = string.Empty;
            strAgentG1Code = string.Empty;
            strAgentStatus = string.Empty;
            strAgentGroup = string.Empty;
            strAgentHid = string.Empty;
            strRef3 = string.Empty;
            strReferBy = string.Empty;
            strApproveBy = string.Empty;

            strRemark = string.Empty;
            strGps = string.Empty;
            strPoiName = string.Empty;


            return;
        }

        /// <summary>
        /// Resets every product return field to empty; it does not touch strListData.
        /// </summary>
        public static void trLoadDefaultG1Product()
        {

            strPId = string.Empty;
            strPCode = string.Empty;
            strPName = string.Empty;
            strPDesc = string.Empty;
            strPCategory = string.Empty;
            strPVendor = string.Empty;
            strPPrice = string.Empty;
            strPPoint = string.Empty;
            strPCost = string.Empty;
            strPNow= string.Empty;
            strPMax = string.Empty;
            strPMin = string.Empty;
            strPPrinter = string.Empty;
            strPStatus= string.Empty;
            strPOwner = string.Empty;
            strPCompatible = string.Empty;
            strPDateTime = string.Empty;
            strPPhoto = string.Empty;

            strPDisc = string.Empty;
            strPDiscEn = string.Empty;
            strPTaxType = string.Empty;
            strPTaxIncl = string.Empty;
            strPPriceL1 = string.Empty;
            strPPriceL2 = string.Empty;
            strPPriceL3 = string.Empty;
            strPPriceL4 = string.Empty;
            strPPriceL5 = string.Empty;
            strPPromo = string.Empty;
            strPPromoRate = string.Empty;
            strPQtyType = string.Empty;
            strPMaster = string.Empty;
            strPSubset = string.Empty;

            strPCoorX =string.Empty;
            strPCoorY = string.Empty;
            strPCoorZ = string.Empty;
            strPCoorR = string.Empty;
            strPCoorC = string.Empty;
            strPCoorName = string.Empty;

            strPVarType1 = string.Empty;
            strPVarType2 = string.Empty;
            strPVarType3 = string.Empty;
            strPVarType4 = string.Empty;
            strPVarType5= string.Empty;

            strPMisc1 = string.Empty;
            strPMisc2 = string.Empty;
            strPMisc3 = string.Empty;
            strPMisc4 = string.Empty;
            strPMisc5 = string.Empty;

            strPBarCode = string.Empty;
            strPSerialList = string.Empty;
            strPBatchList = string.Empty;
            strPExpiredList = string.Empty;
            return;
        }


        /// <summary>
        /// Call this between payments. It clears the item, amount, remark and GPS values, which
        /// trPreparePostData would otherwise send again.
        /// </summary>
        public static void trLoadDefaultG1Pay()
        {
            strPItem = string.Empty;
            strAmount = string.Empty;
            strRemark = string.Empty;
            strGps = string.Empty;
            return;
        }




        /// <summary>
        /// Builds a new list of 27 action names, 17 starting with "cust" and 10 with "merc",
        /// replacing any previous list. Several actions that trSendToG1Server handles, such as
        /// "mercGetAgentProfile" and "custGetMercProductListMaster", are not in it.
        /// </summary>
        public static void trLoadDefaultActions()
        {
            string strAddition = string.Empty;
            strListAction = new List<string>();

            strAddition = "custInfo";
            strListAction.Add(strAddition);
            strAddition = "custInfoByIc";
            strListAction.Add(strAddition);
            strAddition = "custVerify";
            strListAction.Add(strAddition);
            strAddition = "custCheck";
            strListAction.Add(strAddition);
            strAddition = "custTimeIn";
            strListAction.Add(strAddition);
            strAddition = "custTimeOut";
            strListAction.Add(strAddition);
            strAddition = "custTimeInByOutlet";
            strListAction.Add(strAddition);
            strAddition = "custTimeOutByOutlet";
            strListAction.Add(strAddition);
            strAddition = "custTimeReport";
            strListAction.Add(strAddition);
            strAddition = "custSalesReward";
            strListAction.Add(strAddition);
            strAddition = "custSalesReport";
            strListAction.Add(strAddition);
            strAddition = "custUploadGetMercProductList";
            strListAction.Add(strAddition);
            strAddition = "custTaskReportApp";
            strListAction.Add(strAddition);
            strAddition = "custGetMercProductList";
            strListAction.Add(strAddition);
            strAddition = "custGetSalesOrderInfo";
            strListAction.Add(strAddition);
            strAddition = "custGetInvoiceInfo";
            strListAction.Add(strAddition);
            strAddition = "custUploadOrderData";
            strListAction.Add(strAddition);




            strAddition = "mercVerifyIdPass";
            strListAction.Add(strAddition);
            strAddition = "mercGetAgentList";
            strListAction.Add(strAddition);
            strAddition = "mercSalesReportApp";
            strListAction.Add(strAddition);
            strAddition = "mercGetMercProductList";
            strListAction.Add(strAddition);
            strAddition = "mercGetSalesOrderInfo";
            strListAction.Add(strAddition);
            strAddition = "mercGetInvoiceInfo";
            strListAction.Add(strAddition);
            strAddition = "mercUploadOrderData";
            strListAction.Add(strAddition);


            strAddition = "mercCreateAgentProfile";
            strListAction.Add(strAddition);
            strAddition = "mercCreateAgentDatabase";
            strListAction.Add(strAddition);
            strAddition = "mercUpdateAgentProfile";
            strListAction.Add(strAddition);


            return;
        }

        /// <summary>
        /// timeout is in seconds and is passed down unchanged to trSendPostAct, which converts it
        /// to milliseconds. The body contains no await, so everything, including the blocking web
        /// post, runs on the caller's thread, and the returned Task has already completed when the
        /// caller gets it.
        /// </summary>
        public static async Task<string> trSendToG1Server(int timeout)
        {
            // This local hides the static strOutput property, so the static keeps its old value.
            string strOutput = string.Empty;

            // The payload is built before the connectivity check, so trPreparePostData runs, and
            // strips the hyphens from strAgentIc, even when the device is offline.
            string strInput = trPreparePostData();

            // Is device online?
            if (DataPollingPage.GetInstance().IsOnline() == true)
            {
                // Posts to strUrl; the value returned is either the decoded server text or an
                // error string from trSendPostAct.
                strOutput = trWebPost(strUrl, strInput, timeout);

                // trSendPostAct returns failures as text beginning with "Error", so those skip
                // parsing and go back to the caller unchanged.
                if (strOutput.StartsWith("Error") == false)
                {
                    // Profile actions copy each key:value pair into the static fields. The caller
                    // then gets the "Done: Parse n items!" summary instead of the raw reply.
                    if (strAction == "mercGetAgentProfile")
                    {
                        strOutput = trParseWebReturnData(strOutput);
                    }
                    else if (strAction == "mercGetMercProductList")
                    {
                        // Clear throws if strListData is null. trParseProductDataToList clears the
                        // list again, so the list is empty even when the reply has no product
                        // data.
                        strListData.Clear();
                        strOutput = trParseProductDataToList(strOutput);
                    }
                    else if (strAction == "custGetMercProductList")
                    {
                        strListData.Clear();
                        strOutput = trParseProductDataToList(strOutput);
                    }
                    else if (strAction == "custGetMercProductListMaster")
                    {
                        strListData.Clear();
                        strOutput = trParseProductDataToList(strOutput);
                    }
                    else if (strAction == "custGetMercProductListSlave")
                    {
                        strListData.Clear();
                        strOutput = trParseProductDataToList(strOutput);
                    }
                    else if (strAction == "mercGetInvoiceReport")
                    {
                        // The invoice report uses the line-based parser, which replaces
                        // strListData with a new list only when a "Done: Found" reply is present.
                        strOutput = trParseDataToList(strOutput);
                    }
                    else if (strAction == "custGetAgentProfile")
                    {
                        strOutput = trParseWebReturnData(strOutput);
                    }
                }
            }
            else // Device is offline
            {
                // Offline returns an error built from the localized resource text and sends no
                // request.
                return "Error: " + AppResources.DataConnection;
            }

            // For any action with no branch above, the decoded reply is returned as it came from
            // the server.
            return strOutput;
        }

        /// <summary>
        /// Builds the request text from the static fields in a fixed order, as "key:value" pairs
        /// joined by "|". For example, with strAction "custInfo", strMethod "get", an empty
        /// strCCode and only strUserId "u1" set, the result is
        /// "act:custInfo|method:get|cCode:|uId:u1".
        /// </summary>
        public static string trPreparePostData()
        {
            string strTemp;
            strTemp = string.Empty;
            List<string> strInputData = new List<string>();

            // These three keys are always added, even with empty values, so every request carries
            // "act", "method" and "cCode".
            strInputData.Add("act:" + strAction);
            strInputData.Add("method:" + strMethod);
            strInputData.Add("cCode:" + strCCode);

            // The three merchant checks use .Length, so a null here throws a
            // NullReferenceException. The user and profile checks below use IsNullOrEmpty and skip
            // nulls.
            strTemp = strMercId;
            if (strTemp.Length > 0) strInputData.Add("mId:" + strTemp);

            strTemp = strMercPass;
            if (strTemp.Length > 0) strInputData.Add("mPass:" + strTemp);

            strTemp = strMercHid;
            if (strTemp.Length > 0) strInputData.Add("mHid:" + strTemp);

            strTemp = strUserId;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("uId:" + strTemp);

            strTemp = strUserPass;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("uPass:" + strTemp);

            strTemp = strUserHid;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("uHid:" + strTemp);

            strTemp = strUserRfid;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("uRfid:" + strTemp);

            strTemp = strUserIc;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("uIc:" + strTemp);

            strTemp = strUserSn;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("uSn:" + strTemp);

            strTemp = strUserG1No;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("uG1No:" + strTemp);

            strTemp = strPItem;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("pItem:" + strTemp);

            strTemp = strAmount;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("amount:" + strTemp);

            // strRemark and strGps are sent here, and both trLoadDefaultG1Profile and
            // trLoadDefaultG1Pay clear them.
            strTemp = strRemark;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("remark:" + strTemp);

            strTemp = strGps;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("gps:" + strTemp);


            // G1 Agent Profile


            strTemp = strNameFirst;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("nameFirst:" + strTemp);

            strTemp = strNameMiddle;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("nameMiddle:" + strTemp);

            strTemp = strNameLast;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("nameLast:" + strTemp);

            strTemp = strAgentIc;
            if (string.IsNullOrEmpty(strTemp) == false)
            {
                // The hyphens are removed from the shared property itself, not from a copy, so
                // "12-34-56" is stored back as "123456" and later readers see the stripped value.
                strAgentIc = strAgentIc.Replace("-", "");
                strInputData.Add("agentIc:" + strAgentIc);
            }

            strTemp = strGender;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("gender:" + strTemp);

            strTemp = strMarriedStatus;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("marriedStatus:" + strTemp);

            strTemp = strAddLine1;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("addLine1:" + strTemp);

            strTemp = strAddLine2;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("addLine2:" + strTemp);

            strTemp = strPostCode;
            // The wire keys for the address fields carry an "add" prefix, so strPostCode is sent
            // as "addPostCode".
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("addPostCode:" + strTemp);

            strTemp = strState;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("addState:" + strTemp);

            strTemp = strCity;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("addCity:" + strTemp);

            strTemp = strCountry;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("addCountry:" + strTemp);

            strTemp = strEmail;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("email:" + strTemp);

            strTemp = strHp1;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("hp1:" + strTemp);

            strTemp = strHp2;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("hp2:" + strTemp);

            strTemp = strTel;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("tel:" + strTemp);

            strTemp = strWhatsapp;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("whatsapp:" + strTemp);

            strTemp = strWechat;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("wechat:" + strTemp);

            strTemp = strMessenger;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("messenger:" + strTemp);


            strTemp = strLicenseNo;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("licenseNo:" + strTemp);

            strTemp = strCarType;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("carType:" + strTemp);

            strTemp = strCarNo;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("carNo:" + strTemp);

            strTemp = strBankName;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("bankName:" + strTemp);

            strTemp = strBankAccName;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("bankAccName:" + strTemp);

            strTemp = strBankAccNo;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("bankAccNo:" + strTemp);

            strTemp = strPhotoAgent;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("photoAgent:" + strTemp);

            strTemp = strPhotoQr;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("photoQr:" + strTemp);

            strTemp = strPhotoIc;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("photoIc:" + strTemp);
            

            strTemp = strCompany;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("company:" + strTemp);

            strTemp = strRegNo;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("regNo:" + strTemp);

            strTemp = strCAddLine1;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("addCLine1:" + strTemp);

            strTemp = strCAddLine2;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("addCLine2:" + strTemp);

            strTemp = strCPostCode;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("addCPostCode:" + strTemp);

            strTemp = strCState;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("addCState:" + strTemp);

            strTemp = strCCity;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("addCCity:" + strTemp);

            strTemp = strCCountry;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("addCCountry:" + strTemp);

            strTemp = strAgentId;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("agentId:" + strTemp);

            strTemp = strAgentPass;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("agentPass:" + strTemp);

            strTemp = strAgentCardNo;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("agentCardNo:" + strTemp);

            strTemp = strAgentRfid;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("agentRfid:" + strTemp);

            strTemp = strAgentG1Code;
            // Sent as "agentG1No", the same key that trParseWebReturnData maps back to
            // strAgentG1Code.
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("agentG1No:" + strTemp);

            strTemp = strAgentHid;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("agentHid:" + strTemp);

            strTemp = strAgentGroup;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("agentGroup:" + strTemp);

            strTemp = strAgentStatus;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("agentStatus:" + strTemp);

            strTemp = strReferBy;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("referBy:" + strTemp);

            strTemp = strApproveBy;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("approveBy:" + strTemp);

            strTemp = strRef3;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("ref3:" + strTemp);

            strTemp = strPoiName;
            if (string.IsNullOrEmpty(strTemp) == false) strInputData.Add("poiName:" + strTemp);


            // Values are joined without escaping, so a "|" or ":" inside a value becomes part of
            // the delimiter structure of the text.
            return string.Join("|", strInputData.ToArray());
        }


        /// <summary>
        /// Base64-encodes the request text and sends it as the form field "mivanor". For example,
        /// "act:x" is sent as "mivanor=YWN0Ong=". A reply that starts with "mivanor" is treated as
        /// "mivanor:&lt;base64&gt;" and the part after the first colon is decoded; any other reply,
        /// including error strings, is returned as is.
        /// </summary>
        public static string trWebPost(string strUrl, string strInput, int timeout)
        {
            string strOutput = string.Empty;
            string strPostData = string.Empty;

            strPostData = "mivanor=" + trEncodeToBase64(strInput);
            strOutput = trSendPostAct(strUrl, strPostData, timeout);

            if (strOutput.StartsWith("mivanor"))
            {
                // The base64 alphabet has no colon, so element 1 holds the whole encoded payload.
                // A malformed payload makes trDecodeFromBase64 throw a FormatException, and
                // nothing in this method catches it.
                strOutput = trDecodeFromBase64(strOutput.Split(':')[1]);
            }

            return strOutput;
        }


        /// <summary>
        /// Sends a blocking form POST and returns the response body as text. timeout arrives in
        /// seconds. Any failure, including a non-success status, for which GetResponse throws a
        /// WebException, is caught: the detail goes into strReqErr and the caller gets one fixed
        /// "Error:" string.
        /// </summary>
        public static string trSendPostAct(string webUri, string postData, int timeout)
        {
            string result = string.Empty;
            // Converts seconds to the milliseconds that WebRequest.Timeout expects, so 15 becomes
            // 15000.
            timeout *= 1000;

            try
            {
                WebRequest request = WebRequest.Create(webUri);
                request.Method = "POST";
                request.Timeout = timeout;

                byte[] byteArray = Encoding.UTF8.GetBytes(postData);
                request.ContentType = "application/x-www-form-urlencoded";
                // ContentLength is the UTF-8 byte count, not the character count, and it must
                // match the number of bytes written below.
                request.ContentLength = byteArray.Length;

                Stream dataStream = request.GetRequestStream();
                dataStream.Write(byteArray, 0, byteArray.Length);
                dataStream.Close();

                WebResponse response = request.GetResponse();
                Stream responseStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(responseStream);
                // StreamReader reads as UTF-8 by default, which matches the UTF-8 encoding used
                // for the request body.
                result = reader.ReadToEnd();

                reader.Close();
                responseStream.Close();
                response.Close();
            }
            catch (Exception e)
            {
                // The caller cannot tell a timeout from a refused connection by the return value;
                // only strReqErr holds the difference.
                strReqErr = e.Message;
                result = "Error: Oops! Unknown error occurred.";
            }


            return result;
        }


        /// <summary>
        /// Async variant built on HttpClient. Here timeout is converted directly with
        /// TimeSpan.FromSeconds, not multiplied by 1000. It records the status in httpStatusCode
        /// and returns either the body or an error string that starts with "Error".
        /// </summary>
        private static async Task<string> _trSendPostAct(string strUri, string postData, int timeout)
        {
            string result = string.Empty;
            HttpClient client = new HttpClient();

            try
            {
                // HttpClient.Timeout must be set before the first request is sent on this client,
                // which is why it comes before PostAsync.
                client.Timeout = TimeSpan.FromSeconds(timeout);

                HttpContent content = new StringContent(postData, Encoding.UTF8, "application/x-www-form-urlencoded");
                HttpResponseMessage response = await client.PostAsync(strUri, content);

                // The status is written to the shared field before it is checked, so it reflects
                // this call even when the body is not read.
                httpStatusCode = response.StatusCode;
                // Only 200 and 202 have their body read. Any other status becomes "Error: " plus
                // the enum name, so a 404 gives "Error: NotFound".
                if (httpStatusCode == HttpStatusCode.OK || httpStatusCode == HttpStatusCode.Accepted)
                    result = await response.Content.ReadAsStringAsync();
                else
                    result = "Error: " + httpStatusCode.ToString();
            }
            catch (HttpRequestException ex)
            {
                // A request timeout from HttpClient surfaces as a TaskCanceledException, not an
                // HttpRequestException, so it falls through to the general catch below.
                result = "Error: " + ex.Message;
            }
            catch (SocketException ex)
            {
                // The "Error Socket:" prefix still starts with "Error", so a caller's
                // StartsWith("Error") test also treats it as a failure.
                result = "Error Socket: " + ex.Message;
            }
            catch (Exception ex)
            {
                result = "Error: " + ex.Message;
            }
            finally
            {
                // Runs on every path, so the client is disposed after each call; no connection is
                // reused between calls.
                client.Dispose();
            }
            return result;
        }


        /// <summary>
        /// Splits the reply on "|" and each segment on ":", and copies each known key into its
        /// static field. Keys are trimmed and compared exactly; unknown keys are ignored. An empty
        /// value keeps the field's previous content, so a reply cannot blank a field. The count in
        /// the summary includes every segment, matched or not.
        /// </summary>
        public static string trParseWebReturnData(string strInput)
        {
            string strOutput = string.Empty;
            string strChkData, strTemp;
            strChkData = string.Empty;
            strTemp = string.Empty;

            string[] strInputItems = { };
            string[] strKeyValue = { };

            char[] separator = { '|' };


            // For "act:custInfo|nameFirst: Ana |email:" there are 3 segments. strAction becomes
            // "custInfo", strNameFirst becomes "Ana" after trimming, strEmail stays unchanged
            // because its value is empty, and the result is "Done: Parse 3 items!".
            strInputItems = strInput.Split(separator);

            if (strInputItems.Length > 0) // Items found
            {
                strOutput = "Done: Parse " + strInputItems.Length.ToString() + " items!";

                for (int i = 0; i < strInputItems.Length; i++)
                {
                    // Only pairs with exactly two parts are used. A value that contains a colon,
                    // such as "10:30", splits into three parts and is dropped entirely.
                    strKeyValue = strInputItems[i].Split(':');

                    if (strKeyValue.Length == 2)
                    {
                        // trTrimSpc removes leading and trailing whitespace, so "nameFirst : Ana"
                        // still matches its key.
                        strChkData = trTrimSpc(strKeyValue[0]);
                        strTemp = trTrimSpc(strKeyValue[1]);

                        // An "act" entry in the reply overwrites strAction after trSendToG1Server
                        // has already used it to choose this parser, so it only affects the next
                        // request.
                        if (strChkData == "act") { if (strTemp.Length > 0) strAction = strTemp; }
                        else if (strChkData == "mId") { if (strTemp.Length > 0) strMercId = strTemp; }
                        else if (strChkData == "mPass") { if (strTemp.Length > 0) strMercPass = strTemp; }
                        else if (strChkData == "mHid") { if (strTemp.Length > 0) strMercHid = strTemp; }
                        else if (strChkData == "uId") { if (strTemp.Length > 0) strUserId = strTemp; }
                        else if (strChkData == "uPass") { if (strTemp.Length > 0) strUserPass= strTemp; }
                        else if (strChkData == "uHid") { if (strTemp.Length > 0) strUserHid = strTemp; }
                        else if (strChkData == "uRfid") { if (strTemp.Length > 0) strUserRfid = strTemp; }
                        else if (strChkData == "uIc") { if (strTemp.Length > 0) strUserIc = strTemp; }

                        else if (strChkData == "uSn") { if (strTemp.Length > 0) strUserSn = strTemp; }
                        else if (strChkData == "uG1No") { if (strTemp.Length > 0) strUserG1No = strTemp; }

                        else if (strChkData == "pItem") { if (strTemp.Length > 0) strPItem = strTemp; }
                        else if (strChkData == "amount") { if (strTemp.Length > 0) strAmount = strTemp; }
                        else if (strChkData == "remark") { if (strTemp.Length > 0) strRemark = strTemp; }
                        else if (strChkData == "gps") { if (strTemp.Length > 0) strGps = strTemp; }

                        else if (strChkData == "nameFirst") { if (strTemp.Length > 0) strNameFirst = strTemp; }
                        else if (strChkData == "nameMiddle") { if (strTemp.Length > 0) strNameMiddle = strTemp; }
                        else if (strChkData == "nameLast") { if (strTemp.Length > 0) strNameLast = strTemp; }
                        else if (strChkData == "agentIc") { if (strTemp.Length > 0) strAgentIc = strTemp; }
                        else if (strChkData == "gender") { if (strTemp.Length > 0) strGender = strTemp; }
                        else if (strChkData == "marriedStatus") { if (strTemp.Length > 0) strMarriedStatus = strTemp; }

                        else if (strChkData == "addLine1") { if (strTemp.Length > 0) strAddLine1 = strTemp; }
                        else if (strChkData == "addLine2") { if (strTemp.Length > 0) strAddLine2 = strTemp; }
                        else if (strChkData == "addPostCode") { if (strTemp.Length > 0) strPostCode = strTemp; }
                        else if (strChkData == "addCity") { if (strTemp.Length > 0) strCity = strTemp; }
                        else if (strChkData == "addState") { if (strTemp.Length > 0) strState = strTemp; }
                        else if (strChkData == "addCountry") { if (strTemp.Length > 0) strCountry = strTemp; }

                        else if (strChkData == "email") { if (strTemp.Length > 0) strEmail = strTemp; }
                        else if (strChkData == "hp1") { if (strTemp.Length > 0) strHp1 = strTemp; }
                        else if (strChkData == "hp2") { if (strTemp.Length > 0) strHp2 = strTemp; }
                        else if ( strChkData == "tel") { if (strTemp.Length > 0) strTel = strTemp; }

                        else if (strChkData == "whatsapp") { if (strTemp.Length > 0) strWhatsapp = strTemp; }
                        else if (strChkData == "wechat") { if (strTemp.Length > 0) strWechat = strTemp; }
                        else if (strChkData == "messenger") { if (strTemp.Length > 0) strMessenger = strTemp; }

                        else if (strChkData == "licenseNo") { if (strTemp.Length > 0) strLicenseNo = strTemp; }
                        else if (strChkData == "carType") { if (strTemp.Length > 0) strCarType = strTemp; }
                        else if (strChkData == "carNo") { if (strTemp.Length > 0) strCarNo = strTemp; }

                        else if (strChkData == "bankName") { if (strTemp.Length > 0) strBankName = strTemp; }
                        else if (strChkData == "bankAccName") { if (strTemp.Length > 0) strBankAccName = strTemp; }
                        else if (strChkData == "bankAccNo") { if (strTemp.Length > 0) strBankAccNo = strTemp; }

                        else if (strChkData == "photoAgent") { if (strTemp.Length > 0) strPhotoAgent = strTemp; }
                        else if (strChkData == "photoQr") { if (strTemp.Length > 0) strPhotoQr = strTemp; }
                        else if (strChkData == "photoIc") { if (strTemp.Length > 0) strPhotoIc = strTemp; }

                        else if (strChkData == "company") { if (strTemp.Length > 0) strCompany = strTemp; }
                        else if (strChkData == "regNo") { if (strTemp.Length > 0) strRegNo = strTemp; }

                        else if (strChkData == "addCLine1") { if (strTemp.Length > 0) strCAddLine1 = strTemp; }
                        else if (strChkData == "addCLine2") { if (strTemp.Length > 0) strCAddLine2 = strTemp; }
                        else if (strChkData == "addCPostCode") { if (strTemp.Length > 0) strCPostCode = strTemp; }
                        else if (strChkData == "addCState") { if (strTemp.Length > 0) strCState = strTemp; }
                        else if (strChkData == "addCCity") { if (strTemp.Length > 0) strCCity = strTemp; }
                        else if (strChkData == "addCCountry") { if (strTemp.Length > 0) strCCountry = strTemp; }

                        else if (strChkData == "agentId") { if (strTemp.Length > 0) strAgentId = strTemp; }
                        else if (strChkData == "agentPass") { if (strTemp.Length > 0) strAgentPass = strTemp; }
                        else if (strChkData == "agentCardNo") { if (strTemp.Length > 0) strAgentCardNo = strTemp; }
                        else if (strChkData == "agentRfid") { if (strTemp.Length > 0) strAgentRfid = strTemp; }
                        else if (strChkData == "agentG1No") { if (strTemp.Length > 0) strAgentG1Code = strTemp; }
                        else if (strChkData == "agentHid") { if (strTemp.Length > 0) strAgentHid = strTemp; }
                        else if (strChkData == "agentGroup") { if (strTemp.Length > 0) strAgentGroup = strTemp; }
                        else if (strChkData == "agentStatus") { if (strTemp.Length > 0) strAgentStatus = strTemp; }
                        else if (strChkData == "referBy") { if (strTemp.Length > 0) strReferBy = strTemp; }
                        else if (strChkData == "approveBy") { if (strTemp.Length > 0) strApproveBy = strTemp; }
                        else if (strChkData == "ref3") { if (strTemp.Length > 0) strRef3 = strTemp; }
                        else if (strChkData == "poiName") { if (strTemp.Length > 0) strPoiName = strTemp; }
                    }
                }
            }
            else
                strOutput = "Error: Server didn't return the data!";

            return strOutput;
        }

        /// <summary>
        /// Handles replies that contain "Done: Found". It takes the last line that contains
        /// "data:", splits that line on ";", and stores everything after the first piece in a new
        /// list assigned to strListData. Any other reply is returned unchanged and leaves
        /// strListData as it was.
        /// </summary>
        public static string trParseDataToList(string strReturn)
        {
            string[] strWorkData = {};

            List<string> strDataList = new List<string>();


            // Server return product list
            if (strReturn.Contains("Done: Found") == true)
            {
                // Lines are split on "\n" only. If the reply uses "\r\n", a stray "\r" stays at
                // the end of each line and ends up in the last record.
                strWorkData = strReturn.Split('\n');
                for (int i = 0; i < strWorkData.Length; i++)
                {
                    if (strWorkData[i].Contains("data:") == true) // Found product list data
                        strReturn = strWorkData[i];
                }

                // Piece 0 is the "data:" prefix itself, which is why the loop below starts at
                // index 1.
                strWorkData = strReturn.Split(';');

                if (strWorkData.Length > 1)
                {
                    for (int i = 1; i < strWorkData.Length; i++)
                    { 
                        strDataList.Add(strWorkData[i]);
                    }

                    strListData = strDataList;
                    // The count covers every piece, including the prefix. For "data:;a;b" there
                    // are 3 pieces, 2 records are stored, and the message says "Loaded 3 items".
                    strReturn = "Done: Loaded " + strWorkData.Length.ToString() + " items!";
                }
                else strReturn = "Error: Invalid data to put in list!";
            }
            
            return strReturn;
        }


        /// <summary>
        /// Clears strListData in place, then for a "Done: Found" reply it fills the list with the
        /// ";"-separated records of the section that starts with "prod". Replies without "Done:
        /// Found" are returned unchanged, with the list already emptied.
        /// </summary>
        public static string trParseProductDataToList(string strReturn)
        {
            string[] strWorkData = { };

            // The list is cleared before the reply is checked, so a failed or unexpected reply
            // leaves it empty, not holding the previous records.
            strListData.Clear();

            // Server return product list
            if (strReturn.Contains("Done: Found") == true)
            {
                // For "Done: Found 2\ndata:;prodA;prodB", this split on the exact text "\ndata:;"
                // gives "Done: Found 2" and "prodA;prodB".
                strWorkData = strReturn.Split(new string[] { "\ndata:;" }, StringSplitOptions.None);
                for (int i = 0; i < strWorkData.Length; i++)
                {
                    // The last segment that starts with "prod" wins. If no segment does, strReturn
                    // keeps the whole reply, and the ";" split below runs over all of it.
                    if (strWorkData[i].StartsWith("prod") == true) // Found product list data
                        strReturn = strWorkData[i];
                }

                strWorkData = strReturn.Split(';');

                if (strWorkData.Length > 0)
                {
                    // Every piece is added, including empty ones, so "prodA;prodB;" gives three
                    // entries, the last one "".
                    foreach (string record in strWorkData)
                    { 
                        strListData.Add(record);
                    }

                    strReturn = "Done: Loaded " + strWorkData.Length.ToString() + " items!";
                }
                else strReturn = "Error: Invalid data to put in list!";
            }

            return strReturn;
        }



        /// <summary>
        /// Decodes the base64 text right away, so invalid input throws a FormatException here, not
        /// when the image is drawn. The factory opens a new MemoryStream over the same byte array
        /// each time the image is loaded.
        /// </summary>
        public static ImageSource trGetImg(string strImg)
        {
            var imageBytes = Convert.FromBase64String(strImg);
            return ImageSource.FromStream(() => new MemoryStream(imageBytes));
        }


        /// <summary>
        /// Same decoding as the overload above, but a failure, including null input, is caught. In
        /// that case source is set to the image decoded from braviNexClass.strImageNotFound and the
        /// method returns false, so callers always get an image to show.
        /// </summary>
        public static bool trGetImg(string strImg, out ImageSource source)
        {
            try
            {
                var imageBytes = Convert.FromBase64String(strImg);
                source = ImageSource.FromStream(() => new MemoryStream(imageBytes));
                return true;
            }
            catch (Exception)
            {
                // This fallback decode is outside the try, so an exception here would reach the
                // caller.
                var imageBytes = Convert.FromBase64String(mivanor.braviNexClass.strImageNotFound);
                source = ImageSource.FromStream(() => new MemoryStream(imageBytes));
                return false;
            }
        }



        /// <summary>
        /// Returns true when the text, with spaces removed, decodes as base64. Null input throws
        /// inside the try and yields false, as does text that is empty after the spaces are
        /// removed.
        /// </summary>
        public static bool trBase64Check(string strBase64)
        {
            try
            {
                // Spaces are removed before decoding, so "YWN0 Ong=" is checked as "YWN0Ong=" and
                // passes. Other whitespace is left in the text for the decoder to handle.
                strBase64 = strBase64.Replace(" ", "");

                if (string.IsNullOrEmpty(strBase64))
                {
                    return false;
                }

                byte[] data = Convert.FromBase64String(strBase64);

                // Encoding.UTF8 replaces invalid byte sequences instead of throwing, so this call
                // never fails, and the result depends only on the base64 decode.
                Encoding.UTF8.GetString(data, 0, data.Length);

                return true;
            }

            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// UTF-8 bytes to base64; the inverse of trDecodeFromBase64. It is used to wrap the request
        /// payload in trWebPost.
        /// </summary>
        public static string trEncodeToBase64(string toEncode)
        {
            byte[] toEncodeAsBytes = System.Text.Encoding.UTF8.GetBytes(toEncode);
            return System.Convert.ToBase64String(toEncodeAsBytes);
        }


        /// <summary>
        /// Throws a FormatException on malformed base64 and an ArgumentNullException on null; this
        /// method catches neither.
        /// </summary>
        public static string trDecodeFromBase64(string encodedData)
        {
            byte[] data = Convert.FromBase64String(encodedData);

            return Encoding.UTF8.GetString(data, 0, data.Length);
        }


        /// <summary>
        /// Passing an empty array to TrimStart and TrimEnd trims whitespace, so the result equals
        /// strInput.Trim(). A null input throws.
        /// </summary>
        public static string trTrimSpc(string strInput)
        {
            char[] trimmedChar = { };

            return strInput.TrimStart(trimmedChar).TrimEnd(trimmedChar);
        }


        /// <summary>
        /// Builds an id from the header, the local time as 14 digits and a six-digit random suffix.
        /// With header "SO" and a random value of 42, the result is "SO", then the 14 time digits,
        /// then "000042", giving a length of the header plus 20. Two ids made in the same second
        /// differ only in the suffix.
        /// </summary>
        public static string trGetOrderId(string strHeader)
        {
            string strCode = string.Empty;
            string strOrderId = string.Empty;
            Random rnd = new Random();
            int intRandom;

            // The upper bound of Next is exclusive, so the value runs from 1 to 999998, and the
            // suffix is never "000000" or "999999".
            intRandom = rnd.Next(1, 999999);
            strCode = string.Format("{0:000000}", intRandom);

            strOrderId = strHeader;
            strOrderId += DateTime.Now.ToString("yyyyMMddHHmmss");
            strOrderId += strCode;
            return strOrderId;
        }



    }
    /// <summary>
    /// A single member whose value is written out explicitly, so its number stays at 15 even if
    /// other members are added before it.
    /// </summary>
    enum eServerCode
    {
        ChangeUser = 15
    }
}
