/*
 * Copies marshalable structures between managed objects and unmanaged memory or byte arrays
 * through the Marshal class. The static helpers write a struct into memory the caller already
 * holds, allocate fresh HGlobal memory for one struct or for a packed run of structs, and read one
 * or many structs back. Blocks returned by StructToPtr<T> and MarshalStructArrayToPtr belong to
 * the caller, who releases them with Marshal.FreeHGlobal. The instance methods pass through a
 * temporary HGlobal buffer, freed after a successful copy, to convert a struct to or from a byte
 * array.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace HOPE5000.Data
{
    public class Operation_Struct
    {
        /// <summary>
        /// 结构体转指针
        /// </summary>
        /// <param name="objStruct">结构体</param>
        /// <param name="fDeleteOld">之前指针内存是否释放</param>
        public static IntPtr StructToPtr(object objStruct, IntPtr oldPtr,bool fDeleteOld = true)
        {
            try
            {
                // No memory is allocated here, so oldPtr must already point at least
                // Marshal.SizeOf bytes of the struct's type, and the returned pointer equals
                // oldPtr; with fDeleteOld true, StructureToPtr first destroys the substructures of
                // the earlier contents, so the block must hold a previously marshaled instance of
                // the same layout.
                IntPtr ptr = oldPtr;

                //这边第一个参数其实是把这个结构体的数据赋进去，就予ptr上；改变ptr数据；
                Marshal.StructureToPtr(objStruct, ptr, fDeleteOld);
                return ptr;
            }
            catch (Exception ex)
            {
                // The failure is written to the console and rethrown as a new Exception carrying
                // only the message, so callers lose the original exception type.
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// 结构体转指针
        /// </summary>
        /// <param name="objStruct">结构体</param>
        /// <param name="bDelete">是否释放原有指针数据</param>
        public static IntPtr StructToPtrNew<T>(IntPtr oldPtr,T objStruct,bool bDelete = true)
        {
            try
            {
                // Generic form of StructToPtr(object, IntPtr, bool) with the pointer first; the
                // same precondition on oldPtr holds.
                IntPtr ptr = oldPtr;
                Marshal.StructureToPtr(objStruct, ptr, bDelete);
                return ptr;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// 结构体转指针
        /// </summary>
        /// <param name="objStruct">结构体</param>
        /// <param name="bDelete">是否释放原有指针数据</param>
        public static IntPtr StructToPtr<T>(T objStruct,bool bDelete = true)
        {
            try
            {
                // The size comes from T, not from the runtime type of objStruct; false is passed
                // because fresh memory holds no earlier structure to destroy.
                IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)));
                Marshal.StructureToPtr(objStruct, ptr, false);
                return ptr;
            }
            catch (Exception ex)
            {
                // Unlike the two pointer-writing overloads, failures are rethrown without console
                // logging.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// 从IntPtr类型中获取需要的结构体数据
        /// </summary>
        public static T PtrToStruct<T>(IntPtr ptr)
        {
            try
            {
                // ptr must point at least SizeOf(T) readable bytes; the result is a new managed
                // copy.
                T ts = (T)Marshal.PtrToStructure(ptr, typeof(T));
                return ts;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// 指针转结构体数组
        /// </summary>
        public static List<T> MarshalPtrToStructArray<T>(IntPtr p, int count)
        {
            try
            {
                List<T> o_structs = new List<T>();

                // Reads count elements laid back to back, moving p forward by SizeOf(T) each time;
                // with a 12-byte T and count 3, reads happen at p, p+12 and p+24. A count of zero
                // or below returns an empty list.
                for (int i = 0; i < count; i++)
                {
                    var stru = (T)Marshal.PtrToStructure(p, typeof(T));
                    o_structs.Add(stru);
                    p = new IntPtr(p.ToInt64() + Marshal.SizeOf(typeof(T)));
                }
                return o_structs;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }

        public static IntPtr MarshalStructArrayToPtr<T>( List<T> sturctlist)
        {
            try
            {
                int nSturctcount = sturctlist.Count;
                // One block of SizeOf(T) times Count bytes, in the same back-to-back layout that
                // MarshalPtrToStructArray reads.
                IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)) * nSturctcount);

                // 循环转换结构体数组中的每个结构体
                for (int i = 0; i < nSturctcount; i++)
                {
                    // Element i starts at offset SizeOf(T) * i; with a 16-byte T, element 2 goes
                    // to p+32.
                    IntPtr p_change = new IntPtr(p.ToInt64() + Marshal.SizeOf(typeof(T)) * i);
                    Marshal.StructureToPtr(sturctlist[i], p_change, false);
                }

                return p;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Structure 转 Byte[]
        /// </summary>
        public byte[] StructToBytes(object obj)
        {
            //得到结构体的大小

            int size = Marshal.SizeOf(obj);

            //分配结构体大小的内存空间

            IntPtr structPtr = Marshal.AllocHGlobal(size);

            //将结构体拷到分配好的内存空间

            Marshal.StructureToPtr(obj, structPtr, false);
            //创建byte数组

            byte[] bytes = new byte[size];
            //复制到byte数组

            Marshal.Copy(structPtr, bytes, 0, size);
            //释放内存空间

            Marshal.FreeHGlobal(structPtr);

            // The bytes follow the marshaled layout of obj, Marshal.SizeOf(obj) long, and
            // BytesToStruct can turn them back into a struct.
            return bytes;
        }

        /// <summary>
        /// Byte[] 转 Structure
        /// </summary>
        public object BytesToStruct(byte[] buf, int len, Type type)
        {
            object rtn;
            // The first len bytes of buf are copied; len must not exceed buf.Length and needs to
            // cover SizeOf(type) for PtrToStructure to read only copied data.
            IntPtr structPtr = Marshal.AllocHGlobal(len);
            //拷到非托管内存中

            Marshal.Copy(buf, 0, structPtr, len);
            //转到托管内存并转换到结构体
            rtn = Marshal.PtrToStructure(structPtr, type);

            //释放内存
            Marshal.FreeHGlobal(structPtr);

            // The struct comes back boxed, so callers cast it to the expected type.
            return rtn;
        }

        public void BytesToStruct(byte[] buf, int len, object rtn)
        {
            IntPtr structPtr = Marshal.AllocHGlobal(len);
            Marshal.Copy(buf, 0, structPtr, len);

            // This overload fills the existing rtn instead of creating one; PtrToStructure(IntPtr,
            // object) needs rtn to be a class with sequential or explicit layout, not a boxed
            // value type.
            Marshal.PtrToStructure(structPtr, rtn);
            Marshal.FreeHGlobal(structPtr);
        }

        public void BytesToStruct(byte[] buf, object rtn)
        {
            // Uses the whole buffer as the length.
            BytesToStruct(buf, buf.Length, rtn);
        }

        public object BytesToStruct(byte[] buf, Type type)
        {
            return BytesToStruct(buf, buf.Length, type);
        }

    }
}
