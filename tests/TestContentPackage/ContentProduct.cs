/*
 * Content product assembly for the test package; its Guid equals TestPackage.ProductUID ignoring
 * case, version 1.2.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using Galtalio.Content.Common;

[assembly: Guid("5f0c2a6e-3b7d-4e21-9a4c-8d1e6b2f7a90")]
[assembly: AssemblyVersion("1.2.0.0")]

namespace TestContent
{
    public class ContentProduct : ContentProductBase
    {
        public ContentProduct() : base(Assembly.GetExecutingAssembly()) { }
    }
}
