/*
 * Turns network messages into byte arrays and back. A registry maps each message id byte to its
 * struct type. A packet is the id, a target view id, then the marshaled struct bytes. The
 * header-less helpers marshal any structure directly.
 */
using UnityEngine;
using RtmMessages;
using System.Runtime.InteropServices;
using System;
using System.Collections.Generic;

public class RtmDataManipulator
{
	static Dictionary<byte, Type> mMessageTypes = new Dictionary<byte, Type>();

    static RtmDataManipulator()
    {
        AddType<Setup>();
        AddType<Info>();
        AddType<PlayerState>();
        AddType<LicensePlate>();
        AddType<TrafficCarList>();
        AddType<StringMessage>();
    }

    /// <summary>
    /// Makes one instance only to read its MessageId; a duplicate id makes Dictionary.Add throw
    /// during static setup.
    /// </summary>
    static void AddType<T>() where T : Message, new() 
    {
        var a = new T();
        mMessageTypes.Add(a.MessageId, a.GetType());
    }
	
	/// <summary>
	/// Size comes from the runtime type. Example: a 12-byte struct yields a 14-byte packet, with id
	/// at index 0 and view id at index 1.
	/// </summary>
	public static byte[] SerializeMessage(Message message, byte targetViewId)
    {
        object objMessage = message;

        int size = Marshal.SizeOf(objMessage);
        byte[] messageData = new byte[size + 2];
        messageData[0] = message.MessageId;
        messageData[1] = targetViewId;

        IntPtr pPacket = Marshal.AllocHGlobal(size);

        Marshal.StructureToPtr(objMessage, pPacket, true);
        Marshal.Copy(pPacket, messageData, 2, size);

        Marshal.FreeHGlobal(pPacket);

        return messageData;
    }

    /// <summary>
    /// Returns null for a null or short array, an unregistered id, or a payload shorter than the
    /// type's size; bytes beyond that size are ignored. targetViewId is written before the id
    /// check, so it changes even when null is returned for an unknown id.
    /// </summary>
    public static Message DeserializeMessage(byte[] bytearray, ref byte targetViewId)
    {
        if (null == bytearray || bytearray.Length < 2)
        {
            return null;
        }

        var msgId = bytearray[0];
        targetViewId = bytearray[1];

        if (!mMessageTypes.ContainsKey(msgId))
        {
            return null;
        }

        var type = mMessageTypes[msgId];
        var size = Marshal.SizeOf(type);

        if (bytearray.Length - 2 < size)
        {
            return null;
        }

        IntPtr pPacket = Marshal.AllocHGlobal(size);
        Message message;
        try
        {
            Marshal.Copy(bytearray, 2, pPacket, size);
            message = (Message)Marshal.PtrToStructure(pPacket, type);
        }
        finally
        {
            Marshal.FreeHGlobal(pPacket);
        }

        return message;
    }

    public static byte[] StructureToByteArray(object obj)
    {
        int len = Marshal.SizeOf(obj);
        byte[] arr = new byte[len];

        IntPtr pObj = Marshal.AllocHGlobal(len);
        Marshal.StructureToPtr(obj, pObj, true);
        Marshal.Copy(pObj, arr, 0, len);
        Marshal.FreeHGlobal(pObj);
        
        return arr;
    }

    /// <summary>
    /// Replaces obj with a new boxed value of its own type; the array must hold at least that
    /// type's marshaled size.
    /// </summary>
    public static void ByteArrayToStructure(byte[] bytearray, ref object obj)
    {
        int len = Marshal.SizeOf(obj);

        IntPtr pObj = Marshal.AllocHGlobal(len);
        try
        {
            Marshal.Copy(bytearray, 0, pObj, len);

            obj = Marshal.PtrToStructure(pObj, obj.GetType());
        }
        finally
        {
            Marshal.FreeHGlobal(pObj);
        }
    }
}
