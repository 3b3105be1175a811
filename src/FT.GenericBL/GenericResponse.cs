/*
 * The result the business methods return: a status, plus whichever of the code, dataset, object or
 * failure count each method fills.
 */
using System.Data;

namespace FT.GenericBL
{
    public class GenericResponse
    {
        public bool ResponseStatus { get; set; }
        public int ResponseCode { get; set; }
        public DataSet ResponseDataset { get; set; }
        public object ResponseObject { get; set; }
        public int FailedRecords { get; set; }
    }
}
