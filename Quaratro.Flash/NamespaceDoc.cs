/*
 * Empty class in the root namespace; it has no members.
 */
namespace Quaratro.Flash {
	class NamespaceDoc {
	}
}
