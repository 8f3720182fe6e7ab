/*
 * Byte helpers for routing-server frames: little-endian integer encoding, joining and slicing
 * arrays, and building the 16-byte header that precedes each message.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Torletro.RoutingServer
{
	public class NetByteUtility
	{
		public static byte[] GetByteArrayFromInt(int integer)
		{
			byte[] array = BitConverter.GetBytes(integer);

			// Forces little-endian order on every platform, so 1 becomes 01 00 00 00.
			if (!BitConverter.IsLittleEndian)
			{
				Array.Reverse(array);
			}

			return array;
		}

		public static byte[] Concat(byte[] header, byte[] message)
		{
			// When one side is empty, the other array itself is returned rather than a copy; if
			// both are empty or null, message is returned.
			if (header == null || header.Length == 0)
			{
				return message;
			}
			if (message == null || message.Length == 0)
			{
				return header;
			}

			byte[] newArray = new byte[header.Length + message.Length];

			header.CopyTo( newArray, 0 );
			message.CopyTo( newArray, header.Length );

			return newArray;
		}

		public static byte[] SubArray( byte[] array, int offset, int length )
		{
			if ( length <= 0 )
			{
				return new byte[ 0 ];
			}
			else if (length + offset > array.Length)
			{
				// An overlong request is cut to the bytes left after offset: offset 6 and length
				// 10 on an 8-byte array copy 2 bytes.
				Debug.LogError( "NetByteUtility :: Length " + length + " + Offset " + offset + " is greater than array length " + array.Length + ", will reduce length." );
				length = array.Length - offset;
			}
			
			byte[] newArray = new byte[ length ];
			Array.Copy( array, offset, newArray, 0, length );
			return newArray;
		}

		public static byte[] BuildHeader( NetMessageConnectionPhase connectionPhase, int messageLength, int recipient )
		{
			return BuildHeader( (byte)connectionPhase, messageLength, recipient );
		}

		public static byte[] BuildHeader( byte command, int size, int target )
		{
			// Layout: four ASCII magic bytes, two zero bytes, the command, one zero byte, then
			// size and target as little-endian ints, 16 bytes in all.
			List<byte> array = new List<byte>();

			byte[] magicBytes = ASCIIEncoding.ASCII.GetBytes( "SR71" );
			array.AddRange( magicBytes );
			array.Add( 0 );
			array.Add( 0 );
			array.Add( command );
			array.Add( 0 );
			byte[] sizeBytes = NetByteUtility.GetByteArrayFromInt( size );
			array.AddRange( sizeBytes );
			byte[] targetBytes = NetByteUtility.GetByteArrayFromInt( target );
			array.AddRange( targetBytes );

			return array.ToArray(); ;
		}
	}

	/// <summary>
	/// Command byte of a frame header. 16 (identify) and 17 (ping) are the connection's own commands;
	/// every game message travels as Live, which the routing server relays to its recipient.
	/// </summary>
	public enum NetMessageConnectionPhase : byte
	{
		Live = 18
	}
}
