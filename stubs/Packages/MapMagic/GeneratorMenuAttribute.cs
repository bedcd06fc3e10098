// Stand-in for MapMagic: the attribute listing a generator in the editor menu.
namespace MapMagic
{
    public class GeneratorMenuAttribute : System.Attribute
    {
        public string menu { get; set; }
        public string name { get; set; }
        public bool disengageable { get; set; }
    }
}
