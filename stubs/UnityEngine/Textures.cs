// Stand-in for UnityEngine's Texture, Texture2D and Sprite: named objects; nothing is uploaded or drawn.
namespace UnityEngine
{
    public class Texture : Object
    {
    }

    public sealed class Texture2D : Texture
    {
        static Texture2D white;

        public Texture2D(int width, int height) { }

        /// <summary>Made again if a scene reset destroyed it.</summary>
        public static Texture2D whiteTexture => white ? white : white = new Texture2D(4, 4) { name = "WhiteTexture" };
    }

    public sealed class Sprite : Object
    {
        Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { name = texture ? texture.name : "" };
    }
}
