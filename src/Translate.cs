/*
 * Caches translations of UI text into toLang, fetching missing ones from a web translation service
 * one at a time. GetTranslate returns the cached text or the original and queues it; a single
 * coroutine works through the queue head by head.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LitJson;

public static class Translate
{
	static Dictionary<string, string> translates = new Dictionary<string, string>();

	static Queue<string> toTranslate = new Queue<string>();

	public static string toLang = string.Empty;

	static Translate()
	{
		Game.OnRestStaticValue += Game_OnRestStaticValue;
	}

	static void Game_OnRestStaticValue()
	{
		toLang = string.Empty;

		Clear();
	}

	public static string GetTranslate(string text)
	{
		string toText;

		if (!translates.TryGetValue(text, out toText))
		{
			toText = text;

			if (!toTranslate.Contains(toText))
			{
				toTranslate.Enqueue(toText);

				// Only the call that makes the queue non-empty starts the coroutine; later items
				// are picked up as it chains itself.
				if (toTranslate.Count == 1)
				{
					Game.game.StartCoroutine(_Translate());
				}
			}
		}

		return toText;
	}

	public static void Remove(string text)
	{
		translates.Remove(text);

		if (toTranslate.Contains(text))
		{
			toTranslate = new Queue<string>(toTranslate.Where(i => i != text));
		}
	}

	public static void Clear()
	{
		translates.Clear();
		toTranslate.Clear();
	}

	static IEnumerator _Translate()
	{
		string text = toTranslate.Peek();
		string q = WWW.EscapeURL(text);

		WWW http = new WWW("https://ajax.googleapis.com/ajax/services/language/translate?v=1.0&q=" + q + "&langpair=%7C" + toLang);

		yield return http;

		try
		{
			JsonData json = JsonMapper.ToObject(http.text);

			translates[text] = json["responseData"]["translatedText"].ToString();
		} 
		catch (Exception err) 
		{
			// On failure nothing is cached, so the text is requested again the next time
			// GetTranslate sees it.
			Debug.Log(err);
		}

		http.Dispose();

		toTranslate.Dequeue();

		if (toTranslate.Count > 0)
		{
			Game.game.StartCoroutine(_Translate());
		}
	}
}
