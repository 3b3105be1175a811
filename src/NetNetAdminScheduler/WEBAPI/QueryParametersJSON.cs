/*
 * Turns an incoming web API request into typed session, user and group fields and checks them. The
 * dynamic constructor fills every field from the payload's parameters block through
 * getParameterValues. The object-and-key constructor only sets defaults and uses the key as the
 * transaction id. BasicFieldValidation reads the fields that construction filled, so it runs
 * afterwards. ValidateJkey checks the Jkey by decrypting it and reports into a new response.
 */
using FT.GenericBL;
using FT.TradingBL;
using NetNetSL;
using System;

namespace NetNetAdminScheduler.WEBAPI
{
    public class QueryParametersJSON
    {
        public QueryParametersJSON(dynamic values)
        {
            // Expects values.parameters to carry jData, jSessionID, jKey and isDetailsReq.
            getParameterValues(values);
        }
        public dynamic Request { get; set; }
        public string strOCToken { get; set; } //Common

        public bool EncOCToken { get; set; } //Common
        public string strOCTransactionId { get; set; }//Common
        public bool isDetailsReq { get; set; }//Common
        public bool IsSessionValid { get; set; }
        public FT.Constant.Constants.RequestProduct ReqProduct { get; set; }
        public string strUserId { get; set; }
        public string strGroupId { get; set; }
        public string strUCCUserId { get; set; }
        public string strUCCGroupId { get; set; }
        public SITemplate objSITemplate { get; set; }
        public string Jkey { get; set; }

        public QueryParametersJSON(Object request, string jKey)
        {
            this.Request = request;
            strUserId = String.Empty;
            strGroupId = String.Empty;
            strUCCUserId = String.Empty;
            strUCCGroupId = String.Empty;
            strOCToken = String.Empty;
            EncOCToken = false;
            ReqProduct = FT.Constant.Constants.RequestProduct.RISK;
            // The same key serves as both the transaction id and Jkey.
            strOCTransactionId = jKey;
            isDetailsReq = false;
            this.Jkey = jKey;
        }

        public void getParameterValues(dynamic values)
        {
            var parameters = values.parameters;
            Request = parameters.jData;
            // Each ID is converted to an upper-case string, and a null ID becomes empty, so UserID
            // " ab12 " becomes " AB12 " here.
            strUserId = (Request.UserID != null) ? Convert.ToString(Request.UserID).ToUpper() : string.Empty;
            strGroupId = (Request.GroupID != null) ? Convert.ToString(Request.GroupID).ToUpper() : string.Empty;
            strUCCUserId = (Request.UCCClientID != null) ? Convert.ToString(Request.UCCClientID).ToUpper() : string.Empty;
            strUCCGroupId = (Request.UCCGroupID != null) ? Convert.ToString(Request.UCCGroupID).ToUpper() : string.Empty;

            // Only user and group IDs are trimmed, so " AB12 " becomes "AB12", while the UCC IDs
            // keep their spaces.
            strUserId = strUserId.Trim();
            strGroupId = strGroupId.Trim();
            strOCToken = (parameters.jSessionID != null) ? parameters.jSessionID : string.Empty;
            // The token is decrypted only when it is non-empty and the config flag is exactly
            // "ON". Any other flag value leaves it as received.
            if (strOCToken != "" && ConfigManager.FINALYTICS_ENCOCTOKEN_FLAG == "ON")
            {
                strOCToken = CommonMethods.DecryptPwdToken(strOCToken);
            }
            // This stays false even after the token has been decrypted.
            EncOCToken = false;
            ReqProduct = FT.Constant.Constants.RequestProduct.RISK;
            // Unlike Jkey below, this gets no empty-string fallback when jKey is null.
            strOCTransactionId = parameters.jKey;
            isDetailsReq = (parameters.isDetailsReq == null) ? false : parameters.isDetailsReq;
            Jkey = (parameters.jKey != null) ? parameters.jKey : string.Empty;
        }

        /// <summary>
        /// Runs every check instead of stopping at the first failure, so one call can add all three
        /// messages. Passing false for bValidateGroupId skips the group check.
        /// </summary>
        public bool BasicFieldValidation(ref RestGenericResponse objResponse, bool bValidateGroupId = true)
        {
            Boolean bolRes = true;
            try
            {
                if (String.IsNullOrEmpty(strOCToken))
                {
                    bolRes = false;
                    // A failed field check adds a message but leaves ResponseStatus as it is, so
                    // callers rely on the return value.
                    objResponse.Messages.Add("JSessionID Id is not provided");
                }
                if (String.IsNullOrEmpty(strUserId))
                {
                    bolRes = false;
                    objResponse.Messages.Add("User Id is not provided");
                }
                if (bValidateGroupId && String.IsNullOrEmpty(strGroupId))
                {
                    bolRes = false;
                    objResponse.Messages.Add("Group Id is not provided");
                }
            }
            catch (Exception)
            {
                objResponse.ResponseStatus = false;
                objResponse.Messages.Add("Error occured while excecution");
            }
            return bolRes;
        }

        public bool ValidateJkey(out RestGenericResponse objResponse)
        {
            // Creates a new response, so the caller's earlier messages are not carried over.
            objResponse = new RestGenericResponse();
            Boolean bolRes = false;
            try
            {
                // Jkey passes only when its TDES decryption equals the fixed expected value. A
                // decryption exception also returns false.
                var strPwdToken = CommonMethods.DecryptTDES(Jkey, "<TDES_KEY>");
                if (strPwdToken == "<JKEY_SECRET>")
                {
                    bolRes = true;
                }
                else
                {
                    bolRes = false;
                    objResponse.ResponseStatus = false;
                    objResponse.Messages.Add("Invalid JWT Token Provided");
                }
            }
            catch (Exception)
            {
                objResponse.ResponseStatus = false;
                objResponse.Messages.Add("Error occured while excecution");
            }
            return bolRes;
        }
    }
}
