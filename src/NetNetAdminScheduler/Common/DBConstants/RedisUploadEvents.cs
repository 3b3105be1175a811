/*
 * Status values of a cache upload, kept as the integers 1 to 3.
 */
namespace NetNetAdminScheduler
{
    public enum RedisUploadEvents
    {
        FAILED = 1,
        INPROGRESS = 2,
        COMPLETED = 3
    }
}
