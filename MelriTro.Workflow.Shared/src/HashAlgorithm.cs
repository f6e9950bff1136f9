/*
 * Accumulates a 64-bit shift-and-add hash; for example GetHash("a") adds the length to 0 to get 1,
 * then adds 1<<17 plus 97 to give 131170.
 */
namespace MelriTro.Workflow.Shared
{
	/// <summary>
	/// Helper class that calculates a unique hash value for the input data.
	/// </summary>
	internal class HashAlgorithm
	{
		private ulong _hash;
		internal HashAlgorithm()
		{
		}
		internal ulong Hash { get { return _hash; } }
		internal static ulong GetHash(string data)
		{
			return GetHash(data, 0);
		}
		internal void AddString(string data)
		{
			_hash = GetHash(data, _hash);
		}
		internal void AddInt(int i)
		{
			_hash += (_hash << 11) + (ulong)i;
		}
		internal void AddULong(ulong u)
		{
			_hash += (_hash << 11) + u;
		}
		private static ulong GetHash(string data, ulong hash)
		{
			hash += (hash << 13) + (ulong)data.Length;
			for (int i = 0; i < data.Length; i++)
				hash += (hash << 17) + data[i];
			return hash;
		}
	}
}
