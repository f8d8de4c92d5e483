// Easy Save 2: a small working replacement. Values are kept by "file?tag=name" in a JSON file of
// tags; with settings.encrypt the whole file is AES-encrypted with a key derived (PBKDF2, random
// salt kept in the file) from the password, and a file without that encryption is refused.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

public class ES2Settings
{
	public enum SaveLocation { File }

	public SaveLocation saveLocation = SaveLocation.File;
	public bool encrypt;
	public string encryptionPassword;
}

public static class ES2
{
	private const string UntaggedKey = "";
	private static readonly byte[] Magic = Encoding.ASCII.GetBytes("ES2AES1\n");
	private const int SaltSize = 16;
	private const int IvSize = 16;
	private const int Iterations = 20000;
	// The game saves every value on each change; deriving the key for each would take about a second.
	private static readonly Dictionary<string, byte[]> keyCache = new Dictionary<string, byte[]>();
	private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions
	{
		IncludeFields = true,
		NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
	};

	public static bool Exists(string path, ES2Settings settings)
	{
		return File.Exists(path);
	}

	public static void Save<T>(T value, string path, ES2Settings settings)
	{
		ParsePath(path, out string file, out string tag);
		byte[] salt = null;
		JsonObject root;
		if (tag != null && File.Exists(file)) root = Read(file, settings, out salt);
		else
		{
			root = new JsonObject();
			salt = ExistingSalt(file);
		}
		root[tag ?? UntaggedKey] = JsonSerializer.SerializeToNode(value, jsonOptions);
		Write(file, root, settings, salt);
	}

	public static T Load<T>(string path, ES2Settings settings)
	{
		ParsePath(path, out string file, out string tag);
		if (!File.Exists(file)) throw new FileNotFoundException("ES2: cannot load '" + path + "': the file does not exist.", file);
		JsonObject root = Read(file, settings, out _);
		string key = tag ?? UntaggedKey;
		if (!root.TryGetPropertyValue(key, out JsonNode node))
		{
			throw new KeyNotFoundException(tag == null
				? "ES2: '" + file + "' holds no untagged value."
				: "ES2: tag '" + tag + "' does not exist in '" + file + "'.");
		}
		try
		{
			return node == null ? default(T) : node.Deserialize<T>(jsonOptions);
		}
		catch (JsonException e)
		{
			throw new InvalidDataException("ES2: '" + path + "' does not hold a " + typeof(T).Name + ".", e);
		}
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

	private static JsonObject Read(string file, ES2Settings settings, out byte[] salt)
	{
		byte[] data = File.ReadAllBytes(file);
		salt = null;
		byte[] text = data;
		if (!StartsWithMagic(data) && settings.encrypt)   // not encrypted with the password
			throw new InvalidDataException("ES2: cannot decrypt '" + file + "' (wrong password or damaged file).");
		if (StartsWithMagic(data))
		{
			int headerSize = Magic.Length + SaltSize + IvSize;
			if (data.Length < headerSize) throw new InvalidDataException("ES2: '" + file + "' is damaged.");
			salt = new byte[SaltSize];
			byte[] iv = new byte[IvSize];
			Buffer.BlockCopy(data, Magic.Length, salt, 0, SaltSize);
			Buffer.BlockCopy(data, Magic.Length + SaltSize, iv, 0, IvSize);
			try
			{
				using (Aes aes = Aes.Create())
				{
					aes.Key = DeriveKey(settings.encryptionPassword, salt);
					text = aes.DecryptCbc(new ReadOnlySpan<byte>(data, headerSize, data.Length - headerSize), iv);
				}
			}
			catch (CryptographicException e)
			{
				throw new InvalidDataException("ES2: cannot decrypt '" + file + "' (wrong password or damaged file).", e);
			}
		}
		try
		{
			return JsonNode.Parse(text) as JsonObject ?? throw new InvalidDataException("ES2: '" + file + "' is not a save file.");
		}
		catch (JsonException e)
		{
			throw new InvalidDataException("ES2: '" + file + "' is not a save file (or the password is wrong).", e);
		}
	}

	private static void Write(string file, JsonObject root, ES2Settings settings, byte[] salt)
	{
		byte[] text = Encoding.UTF8.GetBytes(root.ToJsonString(jsonOptions));
		byte[] data = text;
		if (settings.encrypt)
		{
			salt = salt ?? RandomNumberGenerator.GetBytes(SaltSize);
			byte[] iv = RandomNumberGenerator.GetBytes(IvSize);
			byte[] cipher;
			using (Aes aes = Aes.Create())
			{
				aes.Key = DeriveKey(settings.encryptionPassword, salt);
				cipher = aes.EncryptCbc(text, iv);
			}
			data = new byte[Magic.Length + SaltSize + IvSize + cipher.Length];
			Buffer.BlockCopy(Magic, 0, data, 0, Magic.Length);
			Buffer.BlockCopy(salt, 0, data, Magic.Length, SaltSize);
			Buffer.BlockCopy(iv, 0, data, Magic.Length + SaltSize, IvSize);
			Buffer.BlockCopy(cipher, 0, data, Magic.Length + SaltSize + IvSize, cipher.Length);
		}
		string dir = Path.GetDirectoryName(Path.GetFullPath(file));
		if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
		File.WriteAllBytes(file, data);
	}

	private static byte[] ExistingSalt(string file)
	{
		if (!File.Exists(file)) return null;
		byte[] head = new byte[Magic.Length + SaltSize];
		using (FileStream stream = File.OpenRead(file))
		{
			if (stream.Read(head, 0, head.Length) < head.Length || !StartsWithMagic(head)) return null;
		}
		byte[] salt = new byte[SaltSize];
		Buffer.BlockCopy(head, Magic.Length, salt, 0, SaltSize);
		return salt;
	}

	private static bool StartsWithMagic(byte[] data)
	{
		if (data.Length < Magic.Length) return false;
		for (int i = 0; i < Magic.Length; i++)
		{
			if (data[i] != Magic[i]) return false;
		}
		return true;
	}

	private static byte[] DeriveKey(string password, byte[] salt)
	{
		string cacheKey = password + "\n" + Convert.ToBase64String(salt);
		if (!keyCache.TryGetValue(cacheKey, out byte[] key))
		{
			key = Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, 32);
			keyCache[cacheKey] = key;
		}
		return key;
	}
}
