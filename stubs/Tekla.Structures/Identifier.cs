// Stand-in for Tekla Structures' Open API (Tekla.Structures): only what ElementArea, its host and tests call.
namespace Tekla.Structures
{
    public class Identifier
    {
        public int ID;

        public Identifier(int id)
        {
            ID = id;
        }
    }
}
