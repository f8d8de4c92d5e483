// Easy Save 2: a small working replacement. Values are kept by "file?tag=name" in a JSON file of
// tags; with settings.encrypt the whole file is AES-encrypted with a key made (SHA-256) from the
// password, and a file without that encryption is refused.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

public class ES2Settings
{
	/// <summary>
	/// Only File is offered here; Easy Save 2 also has other locations, such as PlayerPrefs.
	/// </summary>
	public enum SaveLocation { File }

	public SaveLocation saveLocation = SaveLocation.File;
	public bool encrypt;
	public string encryptionPassword;
}

public static class ES2
{
	private const string UntaggedKey = "";
	private static readonly byte[] Magic = Encoding.ASCII.GetBytes("ES2AES1\n");
	private const int IvSize = 16;
	private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions
	{
		IncludeFields = true,
		NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
	};

	public static bool Exists(string path, ES2Settings settings)
	{
		// The whole path, tag part included, is looked up as a file name and settings are ignored,
		// so a tag is never checked here, unlike Easy Save 2, which reports whether that tag
		// exists in the file.
		return File.Exists(path);
	}

	public static void Save<T>(T value, string path, ES2Settings settings)
	{
		ParsePath(path, out string file, out string tag);
		JsonObject root = tag != null && File.Exists(file) ? Read(file, settings) : new JsonObject();
		root[tag ?? UntaggedKey] = JsonSerializer.SerializeToNode(value, jsonOptions);
		Write(file, root, settings);
	}

	public static T Load<T>(string path, ES2Settings settings)
	{
		ParsePath(path, out string file, out string tag);
		JsonObject root = Read(file, settings);
		string key = tag ?? UntaggedKey;
		if (!root.TryGetPropertyValue(key, out JsonNode node))
		{
			throw new KeyNotFoundException(tag == null
				? "ES2: '" + file + "' holds no untagged value."
				: "ES2: tag '" + tag + "' does not exist in '" + file + "'.");
		}
		return node == null ? default(T) : node.Deserialize<T>(jsonOptions);
	}

	public static Dictionary<TKey, TValue> LoadDictionary<TKey, TValue>(string path, ES2Settings settings)
	{
		return Load<Dictionary<TKey, TValue>>(path, settings);
	}

	private static void ParsePath(string path, out string file, out string tag)
	{
		int q = path.IndexOf("?tag=", StringComparison.Ordinal);
		file = q < 0 ? path : path.Substring(0, q);
		tag = q < 0 ? null : path.Substring(q + 5);
	}

	private static JsonObject Read(string file, ES2Settings settings)
	{
		byte[] data = File.ReadAllBytes(file);
		if (settings.encrypt)
		{
			// A file not encrypted with the password is refused as one with the wrong password.
			try
			{
				if (data.Length < Magic.Length + IvSize || !data.AsSpan(0, Magic.Length).SequenceEqual(Magic))
					throw new CryptographicException();
				using (Aes aes = Aes.Create())
				{
					aes.Key = Key(settings.encryptionPassword);
					data = aes.DecryptCbc(data.AsSpan(Magic.Length + IvSize), data.AsSpan(Magic.Length, IvSize));
				}
			}
			catch (CryptographicException e)
			{
				throw new InvalidDataException("ES2: cannot decrypt '" + file + "' (wrong password or damaged file).", e);
			}
		}
		try
		{
			return JsonNode.Parse(data).AsObject();
		}
		catch (JsonException e)
		{
			throw new InvalidDataException("ES2: '" + file + "' is not a save file (or the password is wrong).", e);
		}
	}

	private static void Write(string file, JsonObject root, ES2Settings settings)
	{
		byte[] data = Encoding.UTF8.GetBytes(root.ToJsonString(jsonOptions));
		if (settings.encrypt)
		{
			byte[] iv = RandomNumberGenerator.GetBytes(IvSize);
			using (Aes aes = Aes.Create())
			{
				aes.Key = Key(settings.encryptionPassword);
				data = Magic.Concat(iv).Concat(aes.EncryptCbc(data, iv)).ToArray();
			}
		}
		File.WriteAllBytes(file, data);
	}

	private static byte[] Key(string password)
	{
		return SHA256.HashData(Encoding.UTF8.GetBytes(password));
	}
}
