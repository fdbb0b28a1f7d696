/*
 * Holds reflected member metadata and a factory delegate producing IJsonWrapper instances.
 */
using System;
using System.Reflection;



namespace LitJson
{
	internal struct PropertyMetadata
	{
		public MemberInfo Info;
		public bool       IsField;
		public Type       Type;
	}

	public delegate IJsonWrapper WrapperFactory ();

}
