/*
 * Response shapes for the REST layer. RestGenericResponse starts with an empty message list, while
 * JSONResponse's ErrorMessages stays null until set. ErrorCode gives the numeric codes 1 and 2.
 */
using System.Collections.Generic;

namespace NetNetSL
{
    public class RestGenericResponse
    {
        public bool ResponseStatus { get; set; }
        public int ResponseCode { get; set; }
        public List<string> Messages { get; set; } = new List<string>();
        public object ResponseObject { get; set; }
    }

    public class JSONResponse
    {
        public bool ResponseStatus { get; set; }
        public int ResponseCode { get; set; }
        public List<string> ErrorMessages { get; set; }
        public object ResponseObject { get; set; }
    }

    public enum ErrorCode
    {
        DEFAULT_ERROR_CODE = 1,
        MARKET_CLOSED = 2
    }
}
