using System;
using System.CodeDom.Compiler;

namespace SimpleJson2
{
	[GeneratedCodeAttribute("simple-json", "1.0.0")]
	public interface IJsonSerializerStrategy
	{
		bool TrySerializeNonPrimitiveObject(object input, out object output);
		object DeserializeObject(object value, Type type);
	}
}
#pragma warning restore 1591
