/*
 * Parser grammar symbols; numbering starts above Char.MaxValue, so no member equals any char code.
 */
namespace LitJson
{
	internal enum ParserToken
	{
		// Non-terminal tokens
		None = System.Char.MaxValue + 1,
		Number,
		True,
		False,
		Null,
		CharSeq,
		Char,
		Text,
		Object,
		ObjectPrime,
		Pair,
		PairRest,
		Array,
		ArrayPrime,
		Value,
		ValueRest,
		String,

		// Terminal tokens
		End,
		Epsilon
	}
}
