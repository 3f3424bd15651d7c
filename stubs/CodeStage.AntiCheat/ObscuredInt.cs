// Stand-in for Anti-Cheat Toolkit (CodeStage.AntiCheat.ObscuredTypes): ObscuredInt, an int kept XOR-encrypted in memory.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	[Serializable]
	public struct ObscuredInt
	{
		private static int cryptoKey = 444444;

		private int currentCryptoKey;
		/// <summary>
		/// Unlike the toolkit's ObscuredInt, no fake plain copy sits beside the hidden value, so
		/// tampering is never detected or reported.
		/// </summary>
		private int hiddenValue;

		private ObscuredInt(int value)
		{
			currentCryptoKey = cryptoKey;
			hiddenValue = Encrypt(value, cryptoKey);
		}

		public static void SetNewCryptoKey(int newKey)
		{
			cryptoKey = newKey;
		}

		private static int Encrypt(int value, int key)
		{
			return value ^ key;
		}

		private int InternalDecrypt()
		{
			return hiddenValue ^ currentCryptoKey;
		}

		public static implicit operator ObscuredInt(int value)
		{
			return new ObscuredInt(value);
		}

		public static implicit operator int(ObscuredInt value)
		{
			return value.InternalDecrypt();
		}

		public static ObscuredInt operator ++(ObscuredInt input)
		{
			return new ObscuredInt(input.InternalDecrypt() + 1);
		}

		public static ObscuredInt operator --(ObscuredInt input)
		{
			return new ObscuredInt(input.InternalDecrypt() - 1);
		}

		public override string ToString()
		{
			return InternalDecrypt().ToString();
		}
	}
}
