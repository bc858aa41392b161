/*
 * Defines a two-member enumeration with fixed numeric values 0 and 1.
 */
namespace ELLEDEX.Business.Service.Session
{
    public enum CloudState
    {
        /// <summary>
        /// Explicit numbers keep each value stable if members are reordered.
        /// </summary>
        UpLoad = 0,
        DownLoad = 1,
    }
}
