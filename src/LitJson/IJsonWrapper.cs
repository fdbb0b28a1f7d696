/*
 * Defines a JSON value wrapper that also acts as a list and an ordered dictionary, with type
 * checks, typed getters and setters, and serialization.
 */
using System.Collections;
using System.Collections.Specialized;


namespace LitJson
{
	public interface IJsonWrapper : IList, ICollection,
								   IDictionary, IOrderedDictionary
	{
		bool IsArray { get; }
		bool IsBoolean { get; }
		bool IsDouble { get; }
		bool IsInt { get; }
		bool IsLong { get; }
		bool IsObject { get; }
		bool IsString { get; }

		bool   GetBoolean ();
		double GetDouble  ();
		int    GetInt     ();
		JsonType GetJsonType ();
		long   GetLong    ();
		string GetString  ();

		void SetBoolean (bool val);
		void SetDouble  (double val);
		void SetInt     (int val);
		void SetJsonType (JsonType type);
		void SetLong    (long val);
		void SetString  (string val);

		/// <summary>
		/// One overload returns JSON text; the other writes into a given JsonWriter.
		/// </summary>
		string ToJson ();
		void   ToJson (JsonWriter writer);
	}
}
