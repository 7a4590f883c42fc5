namespace Quaratro.Flash.ViewModels.Settings.Devices
{
	/// <summary>
	/// The <see cref="NamespaceDoc" /> class is used to document this namespace; so that Sandcastle can generate documentation
	/// for this namespace.
	/// </summary>
	/// <exclude/>
	class NamespaceDoc
	{
	}
}
