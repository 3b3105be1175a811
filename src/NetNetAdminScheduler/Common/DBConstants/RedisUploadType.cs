/*
 * Declares six named upload kinds, implicitly numbered 0 to 5 in declaration order.
 */
namespace NetNetAdminScheduler
{
    public enum RedisUploadType
    {
        User,
        UserMigration,
        Contact,
        ProductAllowed,
        SecondLevelAuth,
        UserTemplateMapping
    }
}
