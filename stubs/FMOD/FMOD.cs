// Stand-in for the FMOD low-level API: the result codes its calls return.
namespace FMOD
{
    public enum RESULT
    {
        OK,
        ERR_INVALID_HANDLE
    }
}
