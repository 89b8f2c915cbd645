/*
 * The only member, Renvivan, is 1, so default(PublisherType), which is 0, names no member.
 */
namespace OSOT.CloudTemplate
{
    public enum PublisherType { 
        Renvivan = 1,
    }
}
