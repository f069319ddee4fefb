/*
 * Tests the engine's native building blocks directly through Module calls on stack or raw memory,
 * with no window or map loaded. They cover vector maths and a distance comparer, the pointer,
 * record, list and string containers, and the log and profiler. Container internals are reached by
 * reading raw byte offsets of each object, so these tests fix both the results and the 64-bit
 * layout that the other suites also read. Each test builds its own objects and tidies or destructs
 * them before it ends.
 */
using System;
using System.Runtime.InteropServices;
using BSPViewer.Engine;
using BSPViewer.Types;
using BSPViewer.Utils;
using Xunit;

namespace BSPViewer.Tests
{
    /// <summary>The maths, the containers under the 64-bit layout and the log.</summary>
    public unsafe class CoreTests
    {
        /// <summary>
        /// Crossing x with y gives +z, and swapping the operands gives -z. The second result is
        /// read through v, so the test relies on CrossProduct returning the same r that it writes.
        /// A 3-4-0 vector has magnitude 5. Normalising the zero vector left by a minus a must keep
        /// it at zero.
        /// </summary>
        [Fact]
        public void VectorMathsKeepsItsOperandOrderAndLeavesAZeroVectorAlone()
        {
            CVector3 a, b, r;
            Module.CVector3_Construct(&a, 1f, 0f, 0f);
            Module.CVector3_Construct(&b, 0f, 1f, 0f);
            float* v = (float*)Module.CVector3_CrossProduct(&a, &r, &b);
            Assert.Equal(new[] { 0f, 0f, 1f }, new[] { v[0], v[1], v[2] });
            Module.CVector3_CrossProduct(&b, &r, &a);
            Assert.Equal(-1f, v[2]);
            Module.CVector3_Construct(&a, 3f, 4f, 0f);
            Assert.Equal(5f, Module.CVector3_Magnitude(&a));
            Module.CVector3_Subtract(&a, &a, &a);
            Module.CVector3_Normalize(&a);
            Assert.Equal(0f, Module.CVector3_Magnitude(&a));
            int* min = stackalloc int[3];
            int* max = stackalloc int[3];
            min[0] = min[1] = min[2] = -1;
            max[0] = max[1] = max[2] = 2;
            BoundingBoxCorners corners;
            // This is called with a null object, so the corners depend only on min and max. At
            // three ints per corner, ints 15 to 17 form the sixth corner, which is expected to be
            // (max, min, max) = (2, -1, 2).
            Module.CBSP_GetBoundingBoxCorners(null, &corners, min, max);
            int* c = (int*)&corners;
            Assert.Equal(new[] { 2, -1, 2 }, new[] { c[15], c[16], c[17] });
            float near = 1f, far = 9f;
            // The comparer returns a positive value when the first distance is the nearer one, so
            // sorting with it puts farther distances first.
            Assert.True(Module.CompareDistanceDescending(&near, &far) > 0);
            Assert.True(Module.CompareDistanceDescending(&far, &near) < 0);
        }

        [Fact]
        public void PointerVectorsStepEightBytesAndGrowPastTheirCapacity()
        {
            CStringList list;
            Module.CStringList_Construct(&list);
            Assert.Equal(0u, Module.CStringList_GetCount(&list));
            // This adds ten items, more than the capacity the test later reads. Each buffer is
            // freed right after Add, so the list is expected to keep its own copy of every text.
            for (int i = 0; i < 10; i++)
            {
                IntPtr text = Marshal.StringToHGlobalAnsi("s" + i);
                Module.CStringList_Add(&list, (sbyte*)text);
                Marshal.FreeHGlobal(text);
            }
            Assert.Equal(10u, Module.CStringList_GetCount(&list));
            Assert.Equal("s7", new string(Module.CStringList_Get(&list, 7)));
            // The list is read as its underlying string vector. With ten items, its capacity is
            // expected to be 16.
            std.string_vector* vector = (std.string_vector*)&list;
            Assert.Equal(10u, Module.StringVector_Size(vector));
            Assert.Equal(16u, Module.StringVector_Capacity(vector));
            std.string_vector.const_iterator begin, end;
            Module.StringVector_Begin(vector, &begin);
            *(void**)&end = *(void**)((byte*)vector + 16);
            Assert.Equal(10, Module.StringVectorConstIterator_Difference(&end, &begin));
            Module.StringVectorConstIterator_AddAssign(&begin, 3);
            Assert.Equal("s3", new string(*Module.StringVectorConstIterator_Dereference(&begin)));
            sbyte** strings = stackalloc sbyte*[4];
            strings[0] = (sbyte*)1;
            strings[1] = (sbyte*)2;
            // Copies the two pointers in slots 0 and 1 backward so that the copy ends at slot 4;
            // they land in slots 2 and 3 in their original order.
            Module.CopyStringsBackward(strings, strings + 2, strings + 4);
            Assert.True(strings[2] == (sbyte*)1 && strings[3] == (sbyte*)2);
            Module.CStringList_Clear(&list);
            Assert.Equal(0u, Module.CStringList_GetCount(&list));
            Module.CStringList_Destruct(&list);
            std.package_vector packages;
            Module.PackageVector_Construct(&packages);
            // Buy reserves three slots. The fill writes three copies of the package pointer,
            // starting at the pointer stored at offset 8. The returned end is stored at offset 16
            // by hand, so Size and Capacity both read 3.
            Assert.True(Module.PackageVector_Buy(&packages, 3u));
            CPackage* package = (CPackage*)8;
            CPackage** last = Module.PackageVector_UninitializedFill(&packages, *(CPackage***)((byte*)&packages + 8), 3u, &package);
            *(CPackage***)((byte*)&packages + 16) = last;
            Assert.Equal(3u, Module.PackageVector_Size(&packages));
            Assert.Equal(3u, Module.PackageVector_Capacity(&packages));
            Module.PackageVector_Tidy(&packages);
        }

        [Fact]
        public void RecordVectorsAndListsKeepTheirRecords()
        {
            std.texture_info_vector textures;
            Module.TextureInfoVector_Construct(&textures);
            CTextureManager.TextureInfo info;
            for (uint i = 1; i <= 5; i++)
            {
                IntPtr name = Marshal.StringToHGlobalAnsi("t" + i);
                Module.TextureInfo_Construct(&info, i, 16, 32, (sbyte*)name);
                Marshal.FreeHGlobal(name);
                Module.Vector_PushBack(&textures, &info, 72u);
            }
            Assert.Equal(5u, Module.TextureInfoVector_Size(&textures));
            // Looking up "T4" finds the record named "t4", so the lookup ignores case. The name is
            // read 8 bytes into the returned record.
            Assert.Equal("t4", new string((sbyte*)Module.CTextureManager_FindTexture((CTextureManager*)&textures, (sbyte*)Marshal.StringToHGlobalAnsi("T4")) + 8));
            byte* first = *(byte**)((byte*)&textures + 8);
            // The pushes use 72-byte steps, so 144 ends the second record and 360 ends the fifth.
            // The backward copy puts records one and two into slots four and five. The fifth slot,
            // at 288, then holds the id 2 given to that record's constructor.
            Module.CopyTextureInfosBackward((CTextureManager.TextureInfo*)first, (CTextureManager.TextureInfo*)(first + 144), (CTextureManager.TextureInfo*)(first + 360));
            Assert.Equal(2u, *(uint*)(first + 288));
            Module.TextureInfoVector_Tidy(&textures);
            std.entity_list entities;
            Module.EntityList_Construct(&entities);
            for (int i = 0; i < 3; i++)
            {
                Module.EntityList_PushBack(&entities, (CBSP.CBSPEntity*)(IntPtr)(i + 1));
            }
            // The list keeps its head node pointer at offset 8 and its count at offset 16. The
            // head's previous node holds 3, the last value pushed, so the nodes form a ring
            // through the head.
            std.entity_list_nod._Node* head = *(std.entity_list_nod._Node**)((byte*)&entities + 8);
            Assert.Equal(3, *(int*)((byte*)&entities + 16));
            Assert.True(*Module.EntityList_NodeValue(*Module.EntityList_PrevNode(head)) == (CBSP.CBSPEntity*)3);
            Module.EntityList_Clear(&entities);
            // After Clear, the head links back to itself and the count is zero.
            Assert.True(*Module.EntityList_NextNode(head) == head && *(int*)((byte*)&entities + 16) == 0);
            Module.EntityList_Destruct(&entities);
            std.basic_string text;
            Module.String_Construct(&text, (sbyte*)Marshal.StringToHGlobalAnsi("a string longer than fifteen"));
            Assert.Equal("a string longer than fifteen", new string(Module.String_CStr(&text)));
            // The first text is longer than fifteen characters. After "short" is assigned, CStr is
            // expected to point inside the object, at offset 8, instead of at separate memory.
            Module.String_Assign(&text, (sbyte*)Marshal.StringToHGlobalAnsi("short"));
            Assert.True(Module.String_CStr(&text) == (sbyte*)((byte*)&text + 8));
            Assert.Equal(5u, Module.String_Size(&text));
            Module.String_Tidy(&text);
        }

        [Fact]
        public void TheLogKeepsItsLastLinesAndTheProfilerItsTimes()
        {
            CLog* log = Module.CLog_Construct((CLog*)Module.@new(32u));
            for (int i = 0; i < 14; i++)
            {
                Module.CLog_Write(log, "line " + i, 255, 255, 255);
            }
            Assert.Equal(12, *(int*)((byte*)log + 24));
            // The node list head is at offset 16 of the log. Its first link leads to the oldest
            // node, whose log object pointer is at offset 16.
            byte* first = *(byte**)*(byte**)((byte*)log + 16);
            Assert.Equal("line 2", new string(Module.CLogObject_GetString(*(CLogObject**)(first + 16))));
            Module.CLog_Clear(log);
            Assert.True(Module.CLog_IsEmpty(log));
            Module.CLog_Destruct(log);
            CPerformanceCounter counter;
            Module.CPerformanceCounter_Construct(&counter);
            Module.CPerformanceCounter_Reset(&counter);
            CProfiler profiler;
            Module.CProfiler_Construct(&profiler, &counter);
            sbyte* name = (sbyte*)Marshal.StringToHGlobalAnsi("Work");
            Module.CProfiler_Begin(&profiler, name);
            System.Threading.Thread.Sleep(20);
            Module.CProfiler_End(&profiler, name);
            // A second Begin under the same name after End still leaves one profile. The time must
            // fall between 15 and 1000 after a 20 ms sleep, while GetTotalTime is compared to
            // 0.02, so the two are read in different units.
            Module.CProfiler_Begin(&profiler, name);
            Assert.Equal(1u, Module.CProfiler_GetProfileCount(&profiler));
            Assert.InRange(Module.CProfiler_GetTime(&profiler, name), 15f, 1000f);
            Module.CPerformanceCounter_Update(&counter);
            Assert.True(Module.CPerformanceCounter_GetTotalTime(&counter) >= 0.02f);
            Module.CProfiler_Destruct(&profiler);
        }
    }
}
