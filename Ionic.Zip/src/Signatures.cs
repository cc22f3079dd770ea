/*
 * Declares an int-backed enum whose two members, PKzip and RenviZaPKG, hold 0 and 1.
 */
namespace Ionic.Zip
{
    public enum Signatures : int
    {
        PKzip = 0,
        RenviZaPKG = 1,
    }
}
