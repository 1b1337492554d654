/*
 * Server kinds, numbered upward from zero.
 */
namespace NetDefines
{
    public enum ServerType
    {
        Login = 0,
        Forward,

        /// <summary>
        /// Equals 2, the number of kinds above.
        /// </summary>
        Count
    }
}
