/*
 * Declares an empty internal class with only a parameterless constructor.
 */
namespace Quaratro.Flash.Views.Settings.General
{
    internal class NamespaceDoc
    {
        public NamespaceDoc()
        {
        }
    }
}
