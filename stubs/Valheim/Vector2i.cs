// Stand-in for the game's Vector2i: a pair of ints, here an inventory grid position.
using System;

[Serializable]
public partial struct Vector2i
{
    public int x;
    public int y;

    public Vector2i(int x, int y)
    {
        this.x = x;
        this.y = y;
    }
}
