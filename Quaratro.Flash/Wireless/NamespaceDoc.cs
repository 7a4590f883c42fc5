namespace Quaratro.Flash.Wireless {
	/// <summary>
	/// Holds only the namespace description below.
	/// </summary>
	class NamespaceDoc {
		//wireless module of QUARATRO.FLASH.
	}
}
