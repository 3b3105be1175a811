/*
 * Exposes three POST endpoints that read loosely typed JSON, validate a few fields and hand the
 * resulting work items to background queues instead of doing the work during the request.
 * SyncManagerDataBOD and RedisUploadTypeData delegate to static helpers that build a
 * RestGenericResponse, while RedisStatus checks its own input. All three endpoints pass their
 * result through ProcessJSONResponse and serialize it with Json.NET before returning. The request
 * helpers and RedisStatus catch exceptions, log them and report failure in the response rather
 * than throwing.
 */
using FT.GenericBL;
using NetNetSL;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;

namespace NetNetAdminScheduler.WEBAPI
{
    [RoutePrefix("API/UserData")]
    public class UserDataController : ApiController
    {
        [Route("SyncManagerDataBOD")]
        [HttpPost]
        public JSONResult SyncManagerDataBOD(object request)
        {
            // The body arrives as object and is read through dynamic member access inside
            // SyncManagerData, so a wrong field type surfaces as an exception caught there.
            RestGenericResponse objResponse = SyncManagerData(request);
            return new JSONResult(JsonConvert.SerializeObject(ProcessJSONResponse(objResponse)), Request);
        }
        [Route("RedisUploadTypeData")]
        [HttpPost]
        public JSONResult RedisUploadTypeData(object request)
        {
            RestGenericResponse objResponse = ProcessRedisUploadType(request);
            return new JSONResult(JsonConvert.SerializeObject(ProcessJSONResponse(objResponse)), Request);
        }
        [Route("RedisStatus")]
        [HttpPost]
        public JSONResult RedisStatus(dynamic request)
        {
            RestGenericResponse objResponse = new RestGenericResponse();
            try
            {
                // Null fields become empty strings, so the equality checks below simply fail
                // instead of throwing.
                string sTenantId = request.tenantId != null ? request.tenantId : string.Empty;
                string sStatus = request.status != null ? request.status : string.Empty;

                // Both the configured tenant and the exact lowercase literal "connected" must
                // match; otherwise nothing is queued and ResponseStatus stays at whatever
                // RestGenericResponse starts with.
                if (sTenantId == ConfigManager.TENANTID && sStatus == "connected")
                {
                    // Hands the event to RedisFailedRequestUpdater by enqueuing 1; the meaning of
                    // that value belongs to the queue's consumer.
                    RedisFailedRequestUpdater.Enqueue(1);
                    objResponse.ResponseStatus = true;
                    ErrorLog.WriteLog("RedisFailedDataUpdater.cs", "RedisStatus", "Redis connected event received from cache service");
                }
            }
            catch (Exception ex)
            {
                objResponse.ResponseStatus = false;
                ErrorLog.WriteLog("NetNetAdminScheduler:UserDataController.cs", "OnRedisConnect", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
            }
            return new JSONResult(JsonConvert.SerializeObject(ProcessJSONResponse(objResponse)), Request);
        }
        public static RestGenericResponse SyncManagerData(dynamic request)
        {
            RestGenericResponse objResponse = new RestGenericResponse();
            try
            {
                #region To Log Request
                if (ConfigManager.NETNETADMIN_REST_API_LOGGING == "ON")
                    ErrorLog.WriteLog("NetNetAdminScheduler:UserDataController.cs", "SyncManagerData", "Requested Json:" + Convert.ToString(request) + "\n");
                #endregion
                // ManagerIP is required, but TransactionId may be missing and is then queued as an
                // empty string.
                string sManagerIP = request.ManagerIP != null ? request.ManagerIP : string.Empty;
                string sTransactionId = request.TransactionId != null ? request.TransactionId : string.Empty;


                if (!string.IsNullOrWhiteSpace(sManagerIP))
                {
                    MigrationControl objMigrationControl = new MigrationControl();

                    objMigrationControl.sManagerIP = sManagerIP;
                    objMigrationControl.sTransactionId = sTransactionId;

                    // Success is reported once the item is queued; the response carries no
                    // migration result.
                    MigrationProcessor.Enqueue(objMigrationControl);

                    objResponse.ResponseStatus = true;

                    objResponse.ResponseObject = "success";
                }
                else
                {
                    objResponse.ResponseStatus = false;
                    objResponse.Messages.Add("Request Data is Blank");
                }
            }
            catch (Exception ex)
            {
                objResponse.ResponseStatus = false;
                objResponse.Messages.Add("Error Occured While Processsing Your Request");
                ErrorLog.WriteLog("NetNetAdminScheduler:UserDataController.cs", "SyncManagerData", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
            }          
            return objResponse;

        }

        public static RestGenericResponse ProcessRedisUploadType(dynamic request)
        {
            RestGenericResponse objResponse = new RestGenericResponse();
            try
            {
                #region To Log Request
                if (ConfigManager.NETNETADMIN_REST_API_LOGGING == "ON")
                    ErrorLog.WriteLog("NetNetAdminScheduler:UserDataController.cs", "ProcessRedisUploadType", "Requested Json:" + Convert.ToString(request) + "\n");
                #endregion
                // TransactionId is the only required field; a missing UploadType becomes an empty
                // string, which fails the parse below and yields "Invalid Upload Type".
                string sTransactionId = request.TransactionId != null ? request.TransactionId : string.Empty;
                string sUploadType = request.UploadType != null ? request.UploadType : string.Empty;
                if (!string.IsNullOrWhiteSpace(sTransactionId))
                {
                    RedisUpload objTransactionData = new RedisUpload();

                    objTransactionData.TransactionId = sTransactionId;
                    // The counter starts at 0, matching the 0 passed to UpdateStatus.
                    objTransactionData.UploadedTill = 0;

                    RedisUploadType eRedisUploadType;
                    // Enum.TryParse is case-sensitive and also accepts numeric strings, so "2"
                    // parses even if no member has that value, while a lowercase member name
                    // fails.
                    if (Enum.TryParse(sUploadType, out eRedisUploadType))
                    {
                        objTransactionData.UploadType = eRedisUploadType;
                        // Queuing happens only if the status was first set to INPROGRESS; when
                        // UpdateStatus returns false nothing is queued, yet the response below
                        // still reports success.
                        if (RedisDataUploader.UpdateStatus(eRedisUploadType, sTransactionId, (int)RedisUploadEvents.INPROGRESS, 0))
                        {
                            RedisDataUploader.Enqueue(objTransactionData);
                        }
                        objResponse.ResponseStatus = true;

                        objResponse.ResponseObject = "success";
                    }
                    else
                    {
                        objResponse.ResponseStatus = false;
                        objResponse.Messages.Add("Invalid Upload Type");
                    }
                }
                else
                {
                    objResponse.ResponseStatus = false;
                    objResponse.Messages.Add("Request Data is Blank");
                }
            }
            catch (Exception ex)
            {
                objResponse.ResponseStatus = false;
                objResponse.Messages.Add("Error Occured While Processsing Your Request");
                ErrorLog.WriteLog("NetNetAdminScheduler:UserDataController.cs", "ProcessRedisUploadType", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
            }
            return objResponse;

        }

        /// <summary>
        /// Converts the internal result into the shape sent to clients; a null input returns a
        /// JSONResponse with its default values.
        /// </summary>
        public static JSONResponse ProcessJSONResponse(RestGenericResponse objResponse)
        {
            JSONResponse json = new JSONResponse();
            Dictionary<string, string> dyMessages = new Dictionary<string, string>();

            #region To Prepare JSON Response
            if (objResponse == null)
                return json;
            if (objResponse.ResponseStatus)
            {
                json.ResponseStatus = true;

            }
            else
            {
                json.ResponseStatus = false;

                // Only MARKET_CLOSED passes through to the client; any other failure code is
                // replaced with DEFAULT_ERROR_CODE, so a failure carrying some other specific code
                // reaches the caller as the generic one.
                if (objResponse.ResponseCode == (int)ErrorCode.MARKET_CLOSED)
                {
                    json.ResponseCode = objResponse.ResponseCode;
                }
                else
                {
                    json.ResponseCode = (int)ErrorCode.DEFAULT_ERROR_CODE;
                }
                // Messages are copied only on failure, so success responses never include them,
                // even if some were added.
                json.ErrorMessages = objResponse.Messages;
            }
            // ResponseObject is copied on both paths, so a failed result can still return a
            // payload if one was set.
            json.ResponseObject = objResponse.ResponseObject;
            #endregion

            return json;
        }
    }
}
