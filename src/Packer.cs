/*
 * Converts a state string to Base64 text and back. Pack offsets the UTF-8 bytes with their MD5
 * hash, writes the hash and then the bytes through DES in ECB mode keyed by GameManager.padding,
 * and Base64-encodes the result; Unpack reverses each step and returns null on a short or
 * mismatched payload.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;

public class Packer{
	private MD5CryptoServiceProvider md5=new MD5CryptoServiceProvider();
	
	public string Pack(string state){
		byte[]rawBytes=Encoding.UTF8.GetBytes(state);
		byte[]hash=md5.ComputeHash(rawBytes);
		// Each byte gains the hash byte at its index mod 16, wrapping past 255.
		for(int n=0;n<rawBytes.Length;++n){ rawBytes[n]+=hash[n%16]; }
		DESCryptoServiceProvider des=new DESCryptoServiceProvider();
		des.Mode=CipherMode.ECB;
		des.Padding=PaddingMode.PKCS7;
		des.Key=GameManager.padding;
		using(MemoryStream memStream=new MemoryStream()){
			using(CryptoStream writer=new CryptoStream(memStream,des.CreateEncryptor(),CryptoStreamMode.Write)){
				writer.Write(hash,0,16);
				writer.Write(rawBytes,0,rawBytes.Length);
				writer.FlushFinalBlock();
				return Convert.ToBase64String(memStream.ToArray());
			}
		}
	}
	
	public string Unpack(string str){
		byte[]rawBytes=Convert.FromBase64String(str);
		DESCryptoServiceProvider des=new DESCryptoServiceProvider();
		des.Mode=CipherMode.ECB;
		des.Padding=PaddingMode.PKCS7;
		des.Key=GameManager.padding;
		using(MemoryStream memStream=new MemoryStream(rawBytes)){
			using(CryptoStream reader=new CryptoStream(memStream,des.CreateDecryptor(),CryptoStreamMode.Read)){
				byte[]hash=new byte[16];
				// A payload with fewer than 16 decrypted bytes returns null rather than throwing;
				// bad Base64 or padding still throws.
				if(reader.ReadAtLeast(hash,16,false)!=16){ return null; }
				List<byte>allBytes=new List<byte>();
				int bytedata;
				while((bytedata=reader.ReadByte())!=-1){ allBytes.Add((byte)bytedata); }
				rawBytes=allBytes.ToArray();
				for(int n=0;n<rawBytes.Length;++n){ rawBytes[n]-=hash[n%16]; }
				// Hashing the restored bytes and comparing the result with the stored hash rejects
				// altered data.
				byte[]hash2=md5.ComputeHash(rawBytes);
				for(int n=0;n<16;n++){ if(hash2[n]!=hash[n]){ return null; } }
				return Encoding.UTF8.GetString(rawBytes);
			}
		}
	}
}
