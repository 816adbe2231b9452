/*
 * Empty class with no members, so its instances carry no data.
 */
namespace IU_LogDataRS
{
    public class RS_InfoClass
    {
    }
}
