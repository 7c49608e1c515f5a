// Stand-in for the attribute of newer frameworks that net48 lacks; the compiler runs the method it
// marks when the module loads.
namespace System.Runtime.CompilerServices
{
  [AttributeUsage(AttributeTargets.Method, Inherited = false)]
  internal sealed class ModuleInitializerAttribute : Attribute
  {
  }
}
