/*
 * Pairs two signed 16-bit coordinates, X and Y, set together by the constructor.
 */
namespace ModuleShared;

internal struct COORD
{
    public short X;
    public short Y;

    public COORD(short x, short y)
    {
        X = x;
        Y = y;
    }
}
