/*
 * Enumerates five kinds of iGoogle user preference, from upstring to uplist.
 */
namespace Galnodex.Colorado
{
    enum iGoogleUserPrefType
    {
        upstring,
        upbool,
        upenum,
        uphidden,
        uplist
    }
}
