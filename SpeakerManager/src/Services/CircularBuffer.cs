/*
 * Keeps timestamped samples in a fixed ring and returns them in order from a read index. Each
 * sample goes to the slot given by its timestamp minus a start timestamp. Write and Read share the
 * array and counters under one lock. Write raises a notice when unread samples pass a margin. A
 * new algorithm type index, or a timestamp a whole buffer away from the start, clears the buffer,
 * so the write sets the timing again.
 */
using System;

namespace SpeakerManager.Services;

public class CircularBuffer<T>
{
    /// <summary>
    /// Margin of unread samples, written minus read, above which each Write raises
    /// OnBufferEnoughNotice.
    /// </summary>
    private const int BufferEnoughSize = 16384;

    /// <summary>
    /// 数据缓冲区
    /// </summary>
    public T[] Buffer { get; private set; }
    
    /// <summary>
    /// 缓冲区大小
    /// </summary>
    public int Capacity { get; }
    
    /// <summary>
    /// 写入索引
    /// </summary>
    public int WriteIndex { get; private set; } = 0;
    
    /// <summary>
    /// 读取索引
    /// </summary>
    public int ReadIndex { get; private set; } = 0;
    
    /// <summary>
    /// 开始时间戳
    /// </summary>
    public uint StartTimeStamp { get; private set; } = 0;
    
    /// <summary>
    /// 总写入计数
    /// </summary>
    public long TotalWriteCount { get; private set; } = 0;

    /// <summary>
    /// 总读取计数
    /// </summary>
    public long TotalReadCount { get; private set; } = 0;

    /// <summary>
    /// 算法类型索引
    /// </summary>
    public ushort AlgorithmTypeIndex { get; set; }
    
    public event EventHandler<EventArgs>? OnBufferEnoughNotice;

    // Add lock object
    private object _lockObject = new object();

    /// <summary>
    /// 初始化缓冲区
    /// </summary>
    public CircularBuffer(int capacity)
    {
        Capacity = capacity;
        Buffer = new T[Capacity];
        WriteIndex = 0;
        ReadIndex = 0;
    }
    
    /// <summary>
    /// 写入
    /// </summary>
    public void Write(T[] buffer,uint timeStamp, ushort algorithmTypeIndex)
    {
        // Lock the entire operation
        lock (_lockObject) 
        {
            // A new algorithm type, or a packet a whole buffer or more away from the start (packets
            // lost, or a stream that began again), clears the data and counts. Because WriteIndex
            // becomes 0, the block below then stores the type and start timestamp.
            if (algorithmTypeIndex != AlgorithmTypeIndex || Math.Abs((long)timeStamp - StartTimeStamp) >= Capacity)
            {
                ResetBuffer();
            }
            
            // 开始时间赋值
            if (TotalWriteCount == 0)
            {
                // Nothing is written at start or after a reset, so the incoming timestamp becomes
                // slot 0. Later the wrap below moves the start timestamp on with the slots.
                AlgorithmTypeIndex = algorithmTypeIndex;
                StartTimeStamp = timeStamp;
            }

            if (timeStamp >= StartTimeStamp)
            {
                var bufferLength = buffer.Length;
                // The slot comes from timestamp distance, not from WriteIndex, so a late or
                // repeated packet lands where its time says.
                var indexOffset = timeStamp - StartTimeStamp;
                if (indexOffset + bufferLength < Capacity)
                {
                    Array.Copy(buffer, 0, Buffer, indexOffset, bufferLength);
                }
                else
                {
                    // Example: Capacity 100, StartTimeStamp 1000, timeStamp 1090, 20 samples.
                    // Offset is 90, so 10 samples go to slots 90–99 and 10 wrap to 0–9.
                    // StartTimeStamp becomes 1100, so slot 0 again matches its timestamp.
                    var offset = Capacity - indexOffset;
                    Array.Copy(buffer, 0, Buffer, indexOffset, offset);
                    Array.Copy(buffer, offset, Buffer, 0, bufferLength - offset);
                    StartTimeStamp = (uint)(timeStamp + offset);
                }

                // 计数
                TotalWriteCount = TotalWriteCount + bufferLength;
                WriteIndex = (WriteIndex + bufferLength) % Capacity;
            }
            
            // write notice
            if (TotalWriteCount - TotalReadCount > Services.CircularBuffer<T>.BufferEnoughSize)
            {
                // Raised on every Write while the margin holds, inside the lock, with null event
                // args.
                OnBufferEnoughNotice?.Invoke(this, null!);
            }
        }
    }
    
    /// <summary>
    /// 读取
    /// </summary>
    public T[] Read(int count)
    {
        // Lock the entire operation
        lock (_lockObject)
        {
            var buffer = new T[count];
            
            // 计数
            TotalReadCount = TotalReadCount + count;
            
            // Example: Capacity 100, ReadIndex 95, count 10. Five samples come from slots 95–99
            // and five from 0–4, and ReadIndex becomes 5.
            if (ReadIndex + count < Capacity)
            {
                Array.Copy(Buffer, ReadIndex, buffer, 0, count);
            }
            else
            {
                var offset = Capacity - ReadIndex;
                Array.Copy(Buffer, ReadIndex, buffer, 0, offset);
                Array.Copy(Buffer, 0, buffer, offset, count-offset);
            }
            
            ReadIndex = (ReadIndex + count) % Capacity;

            return buffer;
        }
    }
    
    /// <summary>
    /// 重置
    /// </summary>
    public void ResetBuffer()
    {
        // Takes no lock itself; Write calls it while holding the lock. StartTimeStamp and
        // AlgorithmTypeIndex are left for the next Write to set.
        Buffer = new T[Capacity];
        WriteIndex = 0;
        ReadIndex = 0;
        TotalWriteCount = 0;
        TotalReadCount = 0;
    }
}
