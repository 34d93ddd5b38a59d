/*
 * Source of a signed wind push, which WindTrigger reads on contact.
 */
namespace Wind
{
    public interface IWindInfluence
    {
        float GetInfluence();
    }
}
