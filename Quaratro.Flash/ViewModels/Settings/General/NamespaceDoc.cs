namespace Quaratro.Flash.ViewModels.Settings.General
{
    /// <summary>
    /// Documentation-only class to hold namespace definitions.
    /// </summary>
	class NamespaceDoc
	{
	}
}
