/*
 * Holds one person's id, display name, and online and local flags.
 */
namespace SwapStation
{
    internal class Person
    {
        public string Id;
        public string Name;
        public bool Online;
        public bool Local;
    }
}
