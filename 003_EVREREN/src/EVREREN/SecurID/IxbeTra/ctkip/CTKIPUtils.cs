/*
 * Derives the token key and the ServerFinished MAC for HomerWrapper. Each builds an input from a
 * fixed ASCII label and protocol values and runs it through one OMAC computation over AES, with a
 * 4-byte big-endian counter of 1 appended. GenerateTokenKey keys the OMAC with the client nonce;
 * GenerateServerFinishedPDU_MAC keys it with the derived token key, so the MAC can be checked only
 * after the key exists.
 */
using System;
using EVREREN.SecurID.Cryptography;
using EVREREN.SecurID.IxbeTra.exception;

namespace EVREREN.SecurID.IxbeTra.ctkip
{
	internal static class CTKIPUtils
	{
		/// <summary>
		/// Input layout is secretKey, then the 14 ASCII bytes of "Key generation", then
		/// serverNonce. Example: a 128-byte modulus and a 16-byte nonce give 158 bytes.
		/// </summary>
		public static PinnedByteArray GenerateTokenKey(PinnedByteArray clientNonce, byte[] serverNonce, byte[] secretKey, int outputLength, string PRN_URI)
		{

			// Any URI containing "ct-kip-prf-aes" is accepted; any other throws CtkipException.
			if (PRN_URI.IndexOf("ct-kip-prf-aes") != -1)
			{
				string keyGen = "Key generation";
				
				 
				int pointer = 0;
				// keyGen.Length can size the buffer because the ASCII label has as many UTF-8
				// bytes as characters.
				byte[] keyGenBytes = new byte[secretKey.Length + keyGen.Length + serverNonce.Length];
				Buffer.BlockCopy(secretKey, 0, keyGenBytes, pointer, secretKey.Length);
				pointer += secretKey.Length;

				byte[] keyGenMac = System.Text.Encoding.UTF8.GetBytes(keyGen);
				Buffer.BlockCopy(keyGenMac, 0, keyGenBytes, pointer, keyGenMac.Length);
				pointer += keyGenMac.Length;

				Buffer.BlockCopy(serverNonce, 0, keyGenBytes, pointer, serverNonce.Length);
				return GeneratePRN(clientNonce, keyGenBytes, outputLength);

			}
			throw new CtkipException();
		}



		/// <summary>
		/// Input is the 17 ASCII bytes of "MAC 2 Computation" followed by the client nonce, 33
		/// bytes for a 16-byte nonce, keyed with the token key. Unlike GenerateTokenKey, the URI
		/// must match exactly.
		/// </summary>
		public static PinnedByteArray GenerateServerFinishedPDU_MAC(PinnedByteArray clientNonce, PinnedByteArray secretKey, int outputLength, string PRN_URI) 
		{
			if (PRN_URI.Equals("http://www.rsasecurity.com/rsalabs/otps/schemas/2005/12/ct-kip#ct-kip-prf-aes")) 
			{
				string MAC2C = "MAC 2 Computation";
				

				int pointer = 0;
				
				byte[] macBytes = new byte[MAC2C.Length + clientNonce.Value.Length];
				
				byte[] mac2ComputationBytes = System.Text.Encoding.UTF8.GetBytes(MAC2C);
				Buffer.BlockCopy(mac2ComputationBytes, 0, macBytes, pointer, MAC2C.Length);
				pointer += MAC2C.Length;
				
				Buffer.BlockCopy(clientNonce.Value, 0, macBytes, pointer, clientNonce.Value.Length);				
				return GeneratePRN(secretKey, macBytes, outputLength);
			}

			throw new CtkipException();
		}


		private static PinnedByteArray GeneratePRN(PinnedByteArray secretKey, byte[] variableData, int outputLenInBytes)
		{
			return F_function(secretKey, variableData, 1);
		}

		/// <summary>
		/// Appends round as a 4-byte big-endian counter and returns the OMAC tag over the whole
		/// block. Example: round 1 appends 00 00 00 01.
		/// </summary>
		private static PinnedByteArray F_function(PinnedByteArray secretKey, byte[] inputblock, int round)
		{
			using OMAC prn = new OMAC(new Aes(Aes.CipherMode.CBC), secretKey);
			prn.Init();
			var roundPlus = new byte[inputblock.Length + 4];
			Buffer.BlockCopy(inputblock, 0, roundPlus, 0, inputblock.Length);

			roundPlus[roundPlus.Length - 1] = (byte)(round & 0x0FF);
			round = round / 256;
			roundPlus[roundPlus.Length - 2] = (byte)(round & 0x0FF);
			round = round / 256;
			roundPlus[roundPlus.Length - 3] = (byte)(round & 0x0FF);
			round = round / 256;
			roundPlus[roundPlus.Length - 4] = (byte)(round & 0x0FF);

			prn.Update(roundPlus);
			return prn.GetTag();
		}

	}
}
