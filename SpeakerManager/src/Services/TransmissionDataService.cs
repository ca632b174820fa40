/*
 * Holds an outgoing upgrade image and hands it out in chunks, and separately collects incoming
 * bytes into a preallocated array. On the upload side, UploadPosition is the next byte to send and
 * UploadStartPosition is the start of the last sequential chunk. InitUploadBytes and
 * ClearUploadBytes reset both. The receive side counts the bytes added since InitTempBytes.
 */
using System;

namespace SpeakerManager.Services;

public class TransmissionDataService
{
    /// <summary>
    /// buffer是否为空
    /// </summary>
    public bool IsTempBytesEmpty => TempBytes == null;

    /// <summary>
    /// 缓存二进制
    /// </summary>
    public byte[]? TempBytes { get; private set; }

    /// <summary>
    /// 升级二进制
    /// </summary>
    public byte[]? UploadBytes { get; private set; }

    /// <summary>
    /// 升级二进制大小
    /// </summary>
    public int UploadTotalSize
    {
        get
        {
            if (UploadBytes != null)
            {
                return UploadBytes.Length;
            }

            // -1 means no image is loaded. The chunk methods check UploadBytes for null before
            // they use this value.
            return -1;
        }
    }

    /// <summary>
    /// 升级位置
    /// </summary>
    public uint UploadPosition { get; private set; }

    /// <summary>
    /// 升级开始位置
    /// </summary>
    public uint UploadStartPosition { get; private set; }

    /// <summary>
    /// 接收大小
    /// </summary>
    public uint ReceivedSize { get; private set; }

    public TransmissionDataService()
    {
    }

    /// <summary>
    /// 初始化升级二进制文件
    /// </summary>
    /// <param name="id"></param>
    /// <param name="fileBytes"></param>
    public void InitUploadBytes(int id, byte[] fileBytes)
    {
        UploadBytes = new byte[fileBytes.Length];
        // The first byte of the copy is replaced by the id, cut to its low 8 bits, and the rest is
        // copied unchanged. The input therefore needs at least one byte.
        UploadBytes[0] = (byte)id;
        Array.Copy(fileBytes, 1, UploadBytes, 1, fileBytes.Length - 1);
        UploadPosition = 0;
        UploadStartPosition = 0;
    }
    
    /// <summary>
    /// 初始化升级二进制文件
    /// </summary>
    /// <param name="fileBytes"></param>
    public void InitUploadBytes(byte[] fileBytes)
    {
        UploadBytes = new byte[fileBytes.Length];
        Array.Copy(fileBytes, 0, UploadBytes, 0, fileBytes.Length);
        UploadPosition = 0;
        UploadStartPosition = 0;
    }

    /// <summary>
    /// 清空二进制文件
    /// </summary>
    public void ClearUploadBytes()
    {
        UploadBytes = null;
        UploadPosition = 0;
        UploadStartPosition = 0;
    }

    /// <summary>
    /// 获取特定区间搬运字节
    /// </summary>
    /// <param name="size"></param>
    public byte[]? GetUploadBytes(uint size, int position)
    {
        if (UploadBytes == null)
        {
            return null;
        }

        var bytes = new byte[size];
        // Copies from any position without clamping and advances UploadPosition by size, whatever
        // the position is. UploadStartPosition is left unchanged.
        Array.Copy(UploadBytes, position, bytes, 0, size);
        UploadPosition = UploadPosition + size;

        return bytes;
    }

    /// <summary>
    /// 获取升级二进制字节
    /// </summary>
    /// <param name="size"></param>
    public byte[]? GetUploadBytes(uint size)
    {
        if (UploadBytes == null)
        {
            return null;
        }

        // Returns null once every byte has been handed out, which ends a sequential transfer.
        if (UploadPosition >= UploadTotalSize)
        {
            return null;
        }
        
        // The last chunk is shortened. With 1000 bytes, position 900 and size 256, count is 100.
        // UploadStartPosition becomes 900 and UploadPosition 1000, so the next call returns null.
        var count = size + UploadPosition > UploadTotalSize ? (uint)UploadTotalSize - UploadPosition : size;
        var bytes = new byte[count];
        Array.Copy(UploadBytes, UploadPosition, bytes, 0, count);
        
        UploadStartPosition = UploadPosition;
        UploadPosition = UploadPosition + count;

        return bytes;
    }
    
    /// <summary>
    /// 初始化缓存二进制文件
    /// </summary>
    /// <param name="size"></param>
    public void InitTempBytes(uint size)
    {
        TempBytes = new byte[size];
        ReceivedSize = 0;
    }
    
    /// <summary>
    /// 清空缓存二进制文件
    /// </summary>
    public void ClearTempBytes()
    {
        TempBytes = null;
        ReceivedSize = 0;
    }

    /// <summary>
    /// 写到临时文件
    /// </summary>
    /// <param name="sourceArray"></param>
    /// <param name="sourceIndex"></param>
    /// <param name="destinationIndex"></param>
    /// <param name="length"></param>
    public void AddTempBytes(Array sourceArray, int sourceIndex, int destinationIndex, int length)
    {
        if (TempBytes == null)
        {
            // Data arriving before InitTempBytes or after ClearTempBytes is silently ignored.
            return;
        }

        Array.Copy(sourceArray, sourceIndex, TempBytes, destinationIndex, length);
        // Bytes land at the caller's destination index, and ReceivedSize sums the lengths. It
        // equals the filled amount only if no range is written twice.
        ReceivedSize = ReceivedSize + (uint)length;
    }
}
