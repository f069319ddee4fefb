/*
 * Implements the containers the engine keeps its objects in directly over raw memory, then the
 * engine's rendering helpers. Strings keep up to 15 characters inline and switch to a heap pointer
 * beyond that. Entity and log-object lists are doubly linked lists of 24-byte nodes whose head
 * node is also the end position. The string, texture-info, profile-info and package vectors keep
 * begin, end and capacity pointers at offsets 8, 16 and 24, take memory from @new and return it
 * with delete. The second half reads engine, frustum, picker, timer, sky, text and camera state at
 * fixed offsets and issues OpenGL calls, which need a current context.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using BSPViewer.Engine;
using BSPViewer.Engine.Cameras;
using BSPViewer.Types;
using BSPViewer.Utils;

internal partial class Module
{
    /// <summary>
    /// Copies one character from _Right to _Left.
    /// </summary>
    public static unsafe void CharTraits_Assign(sbyte* _Left, sbyte* _Right)
    {
        *_Left = *_Right;
    }

    /// <summary>
    /// Counts the characters before the terminator, which is not included.
    /// </summary>
    public static unsafe uint CharTraits_Length(sbyte* _First)
    {
        return strlen(_First);
    }

    /// <summary>
    /// Goes through memmove, so the source and destination ranges may overlap; _Count is in
    /// characters of one byte each.
    /// </summary>
    public static unsafe sbyte* CharTraits_Move(sbyte* _First1, sbyte* _First2, uint _Count)
    {
        return (sbyte*)memmove(_First1, _First2, _Count);
    }

    /// <summary>
    /// Placement form: returns _Where unchanged and allocates nothing, so size is ignored and the
    /// object is built in memory the caller already owns.
    /// </summary>
    public static unsafe void* @new(uint size, void* _Where)
    {
        return _Where;
    }

    public static unsafe void delete(void* pointer, void* where)
    {
    }

    /// <summary>
    /// Allocators here carry no state, so copying one only returns self.
    /// </summary>
    [SpecialName]
    public static unsafe std.allocator_base* AllocatorBase_Construct(std.allocator_base* self, std.allocator_base* other)
    {
        return self;
    }

    /// <summary>
    /// The message is a string object at offset 24 of the exception; the returned pointer belongs
    /// to that string and lives only as long as the exception does.
    /// </summary>
    public static unsafe sbyte* LogicError_What(std.logic_error* self)
    {
        return String_CStr((std.basic_string*)((byte*)self + 24));
    }

    /// <summary>
    /// First puts self into the empty inline state, capacity 15 at 28, size 0 at 24 and a
    /// terminator at 8, so String_Assign starts from a valid string with nothing to free. Position
    /// 0 with count uint.MaxValue then asks for the whole of _Right, the npos convention of the
    /// standard string.
    /// </summary>
    [SpecialName]
    public static unsafe std.basic_string* String_Construct(std.basic_string* self, std.basic_string* _Right)
    {
        *(int*)((byte*)self + 28) = 15;
        *(int*)((byte*)self + 24) = 0;
        *((byte*)self + 8) = 0;
        String_Assign(self, _Right, 0u, uint.MaxValue);
        return self;
    }

    /// <summary>
    /// Sets the same empty inline state as the copy constructor, then assigns strlen(_Ptr)
    /// characters; _Ptr must be a non-null, terminated string.
    /// </summary>
    [SpecialName]
    public static unsafe std.basic_string* String_Construct(std.basic_string* self, sbyte* _Ptr)
    {
        *(int*)((byte*)self + 28) = 15;
        *(int*)((byte*)self + 24) = 0;
        *((byte*)self + 8) = 0;
        uint length = strlen(_Ptr);
        String_Assign(self, _Ptr, length);
        return self;
    }

    public static unsafe void String_Tidy(std.basic_string* self)
    {
        // Strings of up to 15 characters are stored inline at offset 8. A capacity of 16 or more
        // means offset 8 holds a pointer to heap memory, which is the only case that is freed
        // here.
        if (16u <= (uint)*(int*)((byte*)self + 28))
        {
            delete(*(void**)((byte*)self + 8));
        }
        *(int*)((byte*)self + 28) = 15;
        *(int*)((byte*)self + 24) = 0;
        *((byte*)self + 8) = 0;
    }

    /// <summary>
    /// A capacity of 16 or more means offset 8 holds a heap pointer, which is returned; otherwise
    /// the characters live at offset 8 itself. With capacity 15 the result is self + 8, with
    /// capacity 31 it is the stored pointer.
    /// </summary>
    public static unsafe sbyte* String_CStr(std.basic_string* self)
    {
        if (16u <= (uint)*(int*)((byte*)self + 28))
        {
            return *(sbyte**)((byte*)self + 8);
        }
        return (sbyte*)((byte*)self + 8);
    }

    /// <summary>
    /// Same rule and result as String_CStr.
    /// </summary>
    public static unsafe sbyte* String_Data(std.basic_string* self)
    {
        if (16u <= (uint)*(int*)((byte*)self + 28))
        {
            return *(sbyte**)((byte*)self + 8);
        }
        return (sbyte*)((byte*)self + 8);
    }

    /// <summary>
    /// Returns the character count at 24, which excludes the terminator.
    /// </summary>
    public static unsafe uint String_Size(std.basic_string* self)
    {
        return (uint)*(int*)((byte*)self + 24);
    }

    /// <summary>
    /// Fixed at uint.MaxValue − 1, one below the value String_Construct passes as npos.
    /// </summary>
    public static unsafe uint String_MaxSize(std.basic_string* self)
    {
        return 4294967294u;
    }

    /// <summary>
    /// Measures _Ptr with strlen and forwards to the counted overload, so _Ptr must be terminated.
    /// </summary>
    public static unsafe std.basic_string* String_Assign(std.basic_string* self, sbyte* _Ptr)
    {
        uint length = strlen(_Ptr);
        return String_Assign(self, _Ptr, length);
    }

    /// <summary>
    /// True when _Ptr points into the current characters, from the first up to but not including
    /// index size: for a 3-character string at D, D + 2 is inside and D + 3, the terminator, is
    /// not.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool String_Inside(std.basic_string* self, sbyte* _Ptr)
    {
        sbyte* data = String_CStr(self);
        return _Ptr >= data && _Ptr < data + *(int*)((byte*)self + 24);
    }

    /// <summary>
    /// Holds no state; the allocator argument is not stored.
    /// </summary>
    [SpecialName]
    public static unsafe std.string_val* StringVal_Construct(std.string_val* self, std.char_allocator* _Al)
    {
        return self;
    }

    [SpecialName]
    public static unsafe std.char_allocator* CharAllocator_Construct(std.char_allocator* self, std.char_allocator* other)
    {
        return self;
    }

    [SpecialName]
    public static unsafe std.char_allocator* CharAllocator_Construct(std.char_allocator* self)
    {
        return self;
    }

    /// <summary>
    /// Frees the block with delete; count is not needed because delete takes only the pointer.
    /// </summary>
    public static unsafe void CharAllocator_Deallocate(std.char_allocator* self, sbyte* _Ptr, uint count)
    {
        delete(_Ptr);
    }

    public static unsafe sbyte* CharAllocator_Allocate(std.char_allocator* self, uint _Count)
    {
        return (sbyte*)@new(_Count);
    }

    /// <summary>
    /// Reports uint.MaxValue as the largest allocation.
    /// </summary>
    public static unsafe uint CharAllocator_MaxSize(std.char_allocator* self)
    {
        return uint.MaxValue;
    }

    /// <summary>
    /// The type argument only selects this overload and is not read; _Count bytes are allocated.
    /// </summary>
    public static unsafe sbyte* AllocateChars(uint _Count, sbyte* type)
    {
        return (sbyte*)@new(_Count);
    }

    /// <summary>
    /// Buys the head node into offset 8 and sets the count at 16 to 0, so an empty list is the head
    /// node alone and the end position is that node.
    /// </summary>
    [SpecialName]
    public static unsafe std.entity_list* EntityList_Construct(std.entity_list* self)
    {
        *(void**)((byte*)self + 8) = EntityList_BuyNode(self);
        *(int*)((byte*)self + 16) = 0;
        return self;
    }

    /// <summary>
    /// Clears the elements while the head still exists, then frees the head and nulls its field.
    /// </summary>
    public static unsafe void EntityList_Destruct(std.entity_list* self)
    {
        EntityList_Clear(self);
        delete(*(void**)((byte*)self + 8));
        *(void**)((byte*)self + 8) = null;
    }

    /// <summary>
    /// Same steps as EntityList_Destruct.
    /// </summary>
    public static unsafe void EntityList_Tidy(std.entity_list* self)
    {
        EntityList_Clear(self);
        delete(*(void**)((byte*)self + 8));
        *(void**)((byte*)self + 8) = null;
    }

    /// <summary>
    /// The end position is the head node itself, so iteration is finished when an iterator reaches
    /// it again.
    /// </summary>
    public static unsafe std.entity_list.iterator* EntityList_End(std.entity_list* self, std.entity_list.iterator* result)
    {
        *(void**)result = *(void**)((byte*)self + 8);
        return result;
    }

    /// <summary>
    /// Reports 1073741823, that is 2^30 − 1, as the largest element count.
    /// </summary>
    public static unsafe uint EntityList_MaxSize(std.entity_list* self)
    {
        return 1073741823u;
    }

    /// <summary>
    /// Node layout is the next pointer at 0, the previous at 8 and the entity pointer at 16. These
    /// accessors return the addresses of those slots so callers can read or rewrite them.
    /// </summary>
    public static unsafe std.entity_list_nod._Node** EntityList_NextNode(std.entity_list_nod._Node* _Pnode)
    {
        return (std.entity_list_nod._Node**)_Pnode;
    }

    public static unsafe std.entity_list_nod._Node** EntityList_PrevNode(std.entity_list_nod._Node* _Pnode)
    {
        return (std.entity_list_nod._Node**)((byte*)_Pnode + 8);
    }

    public static unsafe CBSP.CBSPEntity** EntityList_NodeValue(std.entity_list_nod._Node* _Pnode)
    {
        return (CBSP.CBSPEntity**)((byte*)_Pnode + 16);
    }

    /// <summary>
    /// Returns the address of the entity pointer inside the node the iterator holds; on the end
    /// iterator that is the head node's slot, which holds no element.
    /// </summary>
    public static unsafe CBSP.CBSPEntity** EntityListIterator_Dereference(std.entity_list.iterator* self)
    {
        return (CBSP.CBSPEntity**)(*(byte**)self + 16);
    }

    /// <summary>
    /// The iterator is nothing but the node pointer.
    /// </summary>
    [SpecialName]
    public static unsafe std.entity_list.iterator* EntityListIterator_Construct(std.entity_list.iterator* self, std.entity_list_nod._Node* _Pnode)
    {
        *(std.entity_list_nod._Node**)self = _Pnode;
        return self;
    }

    /// <summary>
    /// Two iterators differ exactly when they hold different nodes; the entity values are not
    /// compared.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool EntityListConstIterator_NotEquals(std.entity_list.const_iterator* self, std.entity_list.const_iterator* _Right)
    {
        return *(void**)self != *(void**)_Right;
    }

    /// <summary>
    /// Same slot as the non-const dereference.
    /// </summary>
    public static unsafe CBSP.CBSPEntity** EntityListConstIterator_Dereference(std.entity_list.const_iterator* self)
    {
        return (CBSP.CBSPEntity**)(*(byte**)self + 16);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool EntityListConstIterator_Equals(std.entity_list.const_iterator* self, std.entity_list.const_iterator* _Right)
    {
        return *(void**)self == *(void**)_Right;
    }

    [SpecialName]
    public static unsafe std.entity_list.const_iterator* EntityListConstIterator_Construct(std.entity_list.const_iterator* self, std.entity_list_nod._Node* _Pnode)
    {
        *(std.entity_list_nod._Node**)self = _Pnode;
        return self;
    }

    /// <summary>
    /// Returns the node the iterator holds, for code that relinks nodes directly.
    /// </summary>
    public static unsafe std.entity_list_nod._Node* EntityListConstIterator_GetNode(std.entity_list.const_iterator* self)
    {
        return *(std.entity_list_nod._Node**)self;
    }

    /// <summary>
    /// Frees the node block; count is ignored.
    /// </summary>
    public static unsafe void EntityNodeAllocator_Deallocate(std.entity_node_allocator* self, std.entity_list_nod._Node* _Ptr, uint count)
    {
        delete(_Ptr);
    }

    /// <summary>
    /// Nothing to run, as node members are plain pointers.
    /// </summary>
    public static unsafe void EntityNodeAllocator_Destroy(std.entity_node_allocator* self, std.entity_list_nod._Node* _Ptr)
    {
    }

    public static unsafe std.entity_list_nod._Node* EntityNodeAllocator_Allocate(std.entity_node_allocator* self, uint _Count)
    {
        // Each node is 24 bytes: next, previous, and an entity pointer.
        return (std.entity_list_nod._Node*)@new(_Count * 24u);
    }

    [SpecialName]
    public static unsafe std.entity_node_allocator* EntityNodeAllocator_Construct(std.entity_node_allocator* self, std.entity_allocator* other)
    {
        return self;
    }

    /// <summary>
    /// Links the node to _Nextarg and _Prevarg and stores the entity pointer that _Myvalarg points
    /// to, not _Myvalarg itself. The neighbours are not updated.
    /// </summary>
    [SpecialName]
    public static unsafe std.entity_list_nod._Node* EntityListNode_Construct(std.entity_list_nod._Node* self, std.entity_list_nod._Node* _Nextarg, std.entity_list_nod._Node* _Prevarg, CBSP.CBSPEntity** _Myvalarg)
    {
        *(std.entity_list_nod._Node**)self = _Nextarg;
        *(std.entity_list_nod._Node**)((byte*)self + 8) = _Prevarg;
        *(CBSP.CBSPEntity**)((byte*)self + 16) = *_Myvalarg;
        return self;
    }

    /// <summary>
    /// No-op, as nodes hold only pointers.
    /// </summary>
    public static unsafe void EntityNode_Destroy(std.entity_list_nod._Node* _Ptr)
    {
    }

    /// <summary>
    /// Allocates _Count nodes of 24 bytes each; the type argument only picks the overload.
    /// </summary>
    public static unsafe std.entity_list_nod._Node* AllocateEntityNodes(uint _Count, std.entity_list_nod._Node* type)
    {
        return (std.entity_list_nod._Node*)@new(_Count * 24u);
    }

    /// <summary>
    /// Same limit as EntityList_MaxSize.
    /// </summary>
    public static unsafe uint EntityAllocator_MaxSize(std.entity_allocator* self)
    {
        return 1073741823u;
    }

    /// <summary>
    /// These list base constructors hold no state and return self.
    /// </summary>
    [SpecialName]
    public static unsafe std.entity_list_ptr* EntityListPtr_Construct(std.entity_list_ptr* self, std.entity_allocator* _Al)
    {
        return self;
    }

    [SpecialName]
    public static unsafe std.entity_allocator* EntityAllocator_Construct(std.entity_allocator* self)
    {
        return self;
    }

    [SpecialName]
    public static unsafe std.entity_allocator* EntityAllocator_Construct(std.entity_allocator* self, std.entity_allocator* other)
    {
        return self;
    }

    [SpecialName]
    public static unsafe std.entity_list_val* EntityListVal_Construct(std.entity_list_val* self, std.entity_allocator* _Al)
    {
        return self;
    }

    [SpecialName]
    public static unsafe std.entity_list_nod* EntityListNod_Construct(std.entity_list_nod* self, std.entity_allocator* _Al)
    {
        return self;
    }

    /// <summary>
    /// Copies the node pointer from _Val into the slot at _Ptr; a null _Ptr writes nothing.
    /// </summary>
    public static unsafe void EntityNodePtrAllocator_ConstructValue(std.entity_nodeptr_allocator* self, std.entity_list_nod._Node** _Ptr, std.entity_list_nod._Node** _Val)
    {
        if (_Ptr != null)
        {
            *_Ptr = *_Val;
        }
    }

    /// <summary>
    /// No-op, since a stored pointer needs no destruction.
    /// </summary>
    public static unsafe void EntityNodePtrAllocator_DestroyValue(std.entity_nodeptr_allocator* self, std.entity_list_nod._Node** _Ptr)
    {
    }

    [SpecialName]
    public static unsafe std.entity_nodeptr_allocator* EntityNodePtrAllocator_Construct(std.entity_nodeptr_allocator* self, std.entity_allocator* other)
    {
        return self;
    }

    /// <summary>
    /// Same guarded copy as EntityNodePtrAllocator_ConstructValue.
    /// </summary>
    public static unsafe void ConstructEntityNodePtr(std.entity_list_nod._Node** _Ptr, std.entity_list_nod._Node** _Val)
    {
        if (_Ptr != null)
        {
            *_Ptr = *_Val;
        }
    }

    public static unsafe void DestroyEntityNodePtr(std.entity_list_nod._Node** _Ptr)
    {
    }

    /// <summary>
    /// Nulls begin, end and capacity at 8, 16 and 24, so size and capacity read 0 until
    /// StringVector_Buy allocates.
    /// </summary>
    [SpecialName]
    public static unsafe std.string_vector* StringVector_Construct(std.string_vector* self)
    {
        *(long*)((byte*)self + 8) = 0;
        *(long*)((byte*)self + 16) = 0;
        *(long*)((byte*)self + 24) = 0;
        return self;
    }

    /// <summary>
    /// Frees the element buffer when begin is non-null and nulls all three pointers. The strings
    /// the elements point to are not freed.
    /// </summary>
    public static unsafe void StringVector_Destruct(std.string_vector* self)
    {
        void** fields = (void**)((byte*)self + 8);
        if (fields[0] != null)
        {
            delete(fields[0]);
        }
        fields[0] = null;
        fields[1] = null;
        fields[2] = null;
    }

    /// <summary>
    /// Treats self as the vector, so begin is index 1 (offset 8) and end index 2. The byte distance
    /// over 8 is the count; 32 bytes give 4.
    /// </summary>
    public static unsafe uint StringVector_Size(std.string_vector* self)
    {
        long* vector = (long*)self;
        return vector[1] == 0 ? 0u : (uint)((vector[2] - vector[1]) >> 3);
    }

    /// <summary>
    /// Uses the capacity pointer at offset 24 instead of end, so it counts reserved slots, not
    /// filled ones.
    /// </summary>
    public static unsafe uint StringVector_Capacity(std.string_vector* self)
    {
        long* vector = (long*)self;
        return vector[1] == 0 ? 0u : (uint)((vector[3] - vector[1]) >> 3);
    }

    /// <summary>
    /// Copies the begin pointer at 8 into result; the const overload returns the same address.
    /// </summary>
    public static unsafe std.string_vector.iterator* StringVector_Begin(std.string_vector* self, std.string_vector.iterator* result)
    {
        *(void**)result = *(void**)((byte*)self + 8);
        return result;
    }

    public static unsafe std.string_vector.const_iterator* StringVector_Begin(std.string_vector* self, std.string_vector.const_iterator* result)
    {
        *(void**)result = *(void**)((byte*)self + 8);
        return result;
    }

    /// <summary>
    /// End is the pointer at 16, one past the last element.
    /// </summary>
    public static unsafe std.string_vector.iterator* StringVector_End(std.string_vector* self, std.string_vector.iterator* result)
    {
        *(void**)result = *(void**)((byte*)self + 16);
        return result;
    }

    /// <summary>
    /// Allocates exactly the requested capacity. A capacity of 0 leaves all three pointers null and
    /// returns false. The limit of 536870911 keeps the product of count × 8 within 32 bits.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool StringVector_Buy(std.string_vector* self, uint _Capacity)
    {
        byte** fields = (byte**)((byte*)self + 8);
        fields[0] = null;
        fields[1] = null;
        fields[2] = null;
        if (_Capacity == 0u)
        {
            return false;
        }
        if (536870911u < _Capacity)
        {
            StringVector_ThrowLengthError(self);
        }
        uint size = _Capacity * 8u;
        byte* buffer = (byte*)@new(size);
        // Begin and end both start at the buffer, so the new vector is empty; only the capacity
        // pointer marks the end of the block.
        fields[0] = buffer;
        fields[1] = buffer;
        fields[2] = buffer + size;
        return true;
    }

    /// <summary>
    /// Identical to StringVector_Destruct: frees the buffer and nulls all three pointers.
    /// </summary>
    public static unsafe void StringVector_Tidy(std.string_vector* self)
    {
        void** fields = (void**)((byte*)self + 8);
        if (fields[0] != null)
        {
            delete(fields[0]);
        }
        fields[0] = null;
        fields[1] = null;
        fields[2] = null;
    }

    /// <summary>
    /// Same as StringVector_Tidy.
    /// </summary>
    public static unsafe void StringVector_Deallocate(std.string_vector* self)
    {
        void** fields = (void**)((byte*)self + 8);
        if (fields[0] != null)
        {
            delete(fields[0]);
        }
        fields[0] = null;
        fields[1] = null;
        fields[2] = null;
    }

    /// <summary>
    /// Writes *_Val into _Count slots starting at _Ptr and returns the slot after the last: filling
    /// 3 slots at P returns P + 24 bytes.
    /// </summary>
    public static unsafe sbyte** StringVector_UninitializedFill(std.string_vector* self, sbyte** _Ptr, uint _Count, sbyte** _Val)
    {
        UninitializedFillStrings(_Ptr, _Count, _Val, (std.cstring_allocator*)self, new std._Scalar_ptr_iterator_tag());
        return (sbyte**)((byte*)_Ptr + _Count * 8u);
    }

    /// <summary>
    /// Reports 1073741823 elements.
    /// </summary>
    public static unsafe uint StringVector_MaxSize(std.string_vector* self)
    {
        return 1073741823u;
    }

    /// <summary>
    /// No-op, since elements are raw pointers.
    /// </summary>
    public static unsafe void StringVector_Destroy(std.string_vector* self, sbyte** _First, sbyte** _Last)
    {
    }

    /// <summary>
    /// Copies the pointers bytewise from [_First, _Last) to _Ptr and returns the end of the copy.
    /// </summary>
    public static unsafe sbyte** StringVector_UninitializedMove(std.string_vector* self, sbyte** _First, sbyte** _Last, sbyte** _Ptr)
    {
        return UninitializedCopyStrings(_First, _Last, _Ptr, (std.cstring_allocator*)self, new std._Scalar_ptr_iterator_tag());
    }

    /// <summary>
    /// Holds no state and returns self.
    /// </summary>
    [SpecialName]
    public static unsafe std.string_vector_val* StringVectorVal_Construct(std.string_vector_val* self, std.cstring_allocator* _Al)
    {
        return self;
    }

    [SpecialName]
    public static unsafe std.cstring_allocator* CStringAllocator_Construct(std.cstring_allocator* self)
    {
        return self;
    }

    [SpecialName]
    public static unsafe std.cstring_allocator* CStringAllocator_Construct(std.cstring_allocator* self, std.cstring_allocator* other)
    {
        return self;
    }

    /// <summary>
    /// Frees the buffer; count is ignored.
    /// </summary>
    public static unsafe void CStringAllocator_Deallocate(std.cstring_allocator* self, sbyte** _Ptr, uint count)
    {
        delete(_Ptr);
    }

    /// <summary>
    /// Allocates _Count pointers of 8 bytes each.
    /// </summary>
    public static unsafe sbyte** CStringAllocator_Allocate(std.cstring_allocator* self, uint _Count)
    {
        return (sbyte**)@new(_Count << 3);
    }

    public static unsafe uint CStringAllocator_MaxSize(std.cstring_allocator* self)
    {
        return 1073741823u;
    }

    /// <summary>
    /// The iterator holds the element address directly.
    /// </summary>
    public static unsafe sbyte** StringVectorIterator_Dereference(std.string_vector.iterator* self)
    {
        return *(sbyte***)self;
    }

    [SpecialName]
    public static unsafe std.string_vector.iterator* StringVectorIterator_Construct(std.string_vector.iterator* self, sbyte** _Ptr)
    {
        *(sbyte***)self = _Ptr;
        return self;
    }

    /// <summary>
    /// Moves by _Off elements of 8 bytes; a negative _Off moves backwards, so -2 subtracts 16.
    /// </summary>
    public static unsafe std.string_vector.iterator* StringVectorIterator_AddAssign(std.string_vector.iterator* self, int _Off)
    {
        *(byte**)self += _Off << 3;
        return self;
    }

    public static unsafe sbyte** StringVectorConstIterator_Dereference(std.string_vector.const_iterator* self)
    {
        return *(sbyte***)self;
    }

    [SpecialName]
    public static unsafe std.string_vector.const_iterator* StringVectorConstIterator_Construct(std.string_vector.const_iterator* self, sbyte** _Ptr)
    {
        *(sbyte***)self = _Ptr;
        return self;
    }

    public static unsafe std.string_vector.const_iterator* StringVectorConstIterator_AddAssign(std.string_vector.const_iterator* self, int _Off)
    {
        *(byte**)self += _Off << 3;
        return self;
    }

    /// <summary>
    /// Takes the byte distance between the iterators, casts it to int and shifts right by 3, which
    /// keeps the sign: -16 bytes give -2.
    /// </summary>
    public static unsafe int StringVectorConstIterator_Difference(std.string_vector.const_iterator* self, std.string_vector.const_iterator* _Right)
    {
        return (int)(*(byte**)self - *(byte**)_Right) >> 3;
    }

    /// <summary>
    /// Forwards with the scalar-pointer tag.
    /// </summary>
    public static unsafe void UninitializedFillStrings(sbyte** _First, uint _Count, sbyte** _Val, std.cstring_allocator* _Al)
    {
        UninitializedFillStrings(_First, _Count, _Val, _Al, new std._Scalar_ptr_iterator_tag());
    }

    /// <summary>
    /// Copies the single pointer *_Val into each of _Count slots; the target memory need not hold
    /// anything beforehand.
    /// </summary>
    public static unsafe void UninitializedFillStrings(sbyte** _First, uint _Count, sbyte** _Val, std.cstring_allocator* allocator, std._Scalar_ptr_iterator_tag tag)
    {
        for (uint i = 0u; i < _Count; i++)
        {
            _First[i] = *_Val;
        }
    }

    /// <summary>
    /// No-ops, since pointer elements need no destruction.
    /// </summary>
    public static unsafe void DestroyStrings(sbyte** _First, sbyte** _Last, std.cstring_allocator* _Al)
    {
    }

    public static unsafe void DestroyStrings(sbyte** _First, sbyte** _Last, std.cstring_allocator* _Al, std._Scalar_ptr_iterator_tag tag)
    {
    }

    /// <summary>
    /// Overwrites every slot in [_First, _Last) with *_Val; an empty range writes nothing.
    /// </summary>
    public static unsafe void FillStrings(sbyte** _First, sbyte** _Last, sbyte** _Val)
    {
        while (_First != _Last)
        {
            *_First = *_Val;
            _First++;
        }
    }

    /// <summary>
    /// Same as FillStrings but bounded by a count.
    /// </summary>
    public static unsafe void FillStringsN(sbyte** _First, uint _Count, sbyte** _Val)
    {
        for (uint i = 0u; i < _Count; i++)
        {
            _First[i] = *_Val;
        }
    }

    /// <summary>
    /// Forwards with the scalar-pointer tag.
    /// </summary>
    public static unsafe sbyte** CopyStringsBackward(sbyte** _First, sbyte** _Last, sbyte** _Dest)
    {
        return CopyStringsBackward(_First, _Last, _Dest, new std._Scalar_ptr_iterator_tag());
    }

    /// <summary>
    /// Copies [_First, _Last) so that it ends just before _Dest and returns the new start. With 2
    /// elements and _Dest at P + 24, the copy lands at P + 8, which is returned. memmove keeps
    /// overlapping ranges correct, as when shifting elements up inside one buffer.
    /// </summary>
    public static unsafe sbyte** CopyStringsBackward(sbyte** _First, sbyte** _Last, sbyte** _Dest, std._Scalar_ptr_iterator_tag tag)
    {
        uint size = (uint)(_Last - _First) * 8u;
        return (sbyte**)memmove((byte*)_Dest - size, _First, size);
    }

    /// <summary>
    /// Forwards with the scalar-pointer tag.
    /// </summary>
    public static unsafe sbyte** UninitializedCopyStrings(sbyte** _First, sbyte** _Last, sbyte** _Dest, std.cstring_allocator* _Al)
    {
        return UninitializedCopyStrings(_First, _Last, _Dest, _Al, new std._Scalar_ptr_iterator_tag());
    }

    /// <summary>
    /// Copies the range to start at _Dest with memmove and returns the address one past the copy;
    /// an empty range copies nothing and returns _Dest.
    /// </summary>
    public static unsafe sbyte** UninitializedCopyStrings(sbyte** _First, sbyte** _Last, sbyte** _Dest, std.cstring_allocator* allocator, std._Scalar_ptr_iterator_tag tag)
    {
        uint size = (uint)(_Last - _First) * 8u;
        return (sbyte**)((byte*)memmove(_Dest, _First, size) + size);
    }

    /// <summary>
    /// Allocates _Count × 8 bytes; the type argument only selects the overload.
    /// </summary>
    public static unsafe sbyte** AllocateStrings(uint _Count, sbyte** type)
    {
        return (sbyte**)@new(_Count << 3);
    }

    /// <summary>
    /// Pointer elements get the scalar tag, which routes to the memmove-based copies.
    /// </summary>
    public static unsafe std._Scalar_ptr_iterator_tag StringPtrIteratorCategory(sbyte** first, sbyte** last)
    {
        return new std._Scalar_ptr_iterator_tag();
    }

    /// <summary>
    /// Each texture info is 72 bytes, so 216 bytes between begin and end mean 3 entries; a null
    /// begin gives 0.
    /// </summary>
    public static unsafe uint TextureInfoVector_Size(std.texture_info_vector* self)
    {
        long* vector = (long*)self;
        return vector[1] == 0 ? 0u : (uint)((vector[2] - vector[1]) / 72);
    }

    /// <summary>
    /// Capacity counts 72-byte slots up to the pointer at 24.
    /// </summary>
    public static unsafe uint TextureInfoVector_Capacity(std.texture_info_vector* self)
    {
        long* vector = (long*)self;
        return vector[1] == 0 ? 0u : (uint)((vector[3] - vector[1]) / 72);
    }

    /// <summary>
    /// Begin and end iterators hold raw element addresses.
    /// </summary>
    public static unsafe std.texture_info_vector.iterator* TextureInfoVector_Begin(std.texture_info_vector* self, std.texture_info_vector.iterator* result)
    {
        *(void**)result = *(void**)((byte*)self + 8);
        return result;
    }

    public static unsafe std.texture_info_vector.const_iterator* TextureInfoVector_Begin(std.texture_info_vector* self, std.texture_info_vector.const_iterator* result)
    {
        *(void**)result = *(void**)((byte*)self + 8);
        return result;
    }

    public static unsafe std.texture_info_vector.iterator* TextureInfoVector_End(std.texture_info_vector* self, std.texture_info_vector.iterator* result)
    {
        *(void**)result = *(void**)((byte*)self + 16);
        return result;
    }

    /// <summary>
    /// Nulls the three pointers; the vector is empty and owns no buffer.
    /// </summary>
    [SpecialName]
    public static unsafe std.texture_info_vector* TextureInfoVector_Construct(std.texture_info_vector* self)
    {
        *(long*)((byte*)self + 8) = 0;
        *(long*)((byte*)self + 16) = 0;
        *(long*)((byte*)self + 24) = 0;
        return self;
    }

    /// <summary>
    /// Frees the buffer if any and nulls the pointers; entries are not destroyed one by one.
    /// </summary>
    public static unsafe void TextureInfoVector_Destruct(std.texture_info_vector* self)
    {
        void** fields = (void**)((byte*)self + 8);
        if (fields[0] != null)
        {
            delete(fields[0]);
        }
        fields[0] = null;
        fields[1] = null;
        fields[2] = null;
    }

    /// <summary>
    /// Same as TextureInfoVector_Destruct.
    /// </summary>
    public static unsafe void TextureInfoVector_Tidy(std.texture_info_vector* self)
    {
        void** fields = (void**)((byte*)self + 8);
        if (fields[0] != null)
        {
            delete(fields[0]);
        }
        fields[0] = null;
        fields[1] = null;
        fields[2] = null;
    }

    /// <summary>
    /// Same as TextureInfoVector_Destruct.
    /// </summary>
    public static unsafe void TextureInfoVector_Deallocate(std.texture_info_vector* self)
    {
        void** fields = (void**)((byte*)self + 8);
        if (fields[0] != null)
        {
            delete(fields[0]);
        }
        fields[0] = null;
        fields[1] = null;
        fields[2] = null;
    }

    /// <summary>
    /// Clears the pointers, returns false for a zero request and otherwise allocates exactly
    /// _Capacity entries. 59652323 × 72 is 4294967256, the largest multiple of 72 that fits in 32
    /// bits, so larger requests go to the length error instead of producing an overflowing size.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool TextureInfoVector_Buy(std.texture_info_vector* self, uint _Capacity)
    {
        byte** fields = (byte**)((byte*)self + 8);
        fields[0] = null;
        fields[1] = null;
        fields[2] = null;
        if (_Capacity == 0u)
        {
            return false;
        }
        if (59652323u < _Capacity)
        {
            TextureInfoVector_ThrowLengthError(self);
        }
        uint size = _Capacity * 72u;
        byte* buffer = (byte*)@new(size);
        // Begin and end both start at the buffer; the vector stays empty until elements are
        // placed.
        fields[0] = buffer;
        fields[1] = buffer;
        fields[2] = buffer + size;
        return true;
    }

    /// <summary>
    /// Fills _Count entries of 72 bytes with copies of *_Val and returns the address after them,
    /// _Ptr + _Count × 72.
    /// </summary>
    public static unsafe CTextureManager.TextureInfo* TextureInfoVector_UninitializedFill(std.texture_info_vector* self, CTextureManager.TextureInfo* _Ptr, uint _Count, CTextureManager.TextureInfo* _Val)
    {
        UninitializedFillTextureInfos(_Ptr, _Count, _Val, (std.texture_info_allocator*)self, new std._Nonscalar_ptr_iterator_tag());
        return (CTextureManager.TextureInfo*)((byte*)_Ptr + _Count * 72u);
    }

    /// <summary>
    /// Same limit as TextureInfoVector_Buy.
    /// </summary>
    public static unsafe uint TextureInfoVector_MaxSize(std.texture_info_vector* self)
    {
        return 59652323u;
    }

    /// <summary>
    /// No-op for the entries.
    /// </summary>
    public static unsafe void TextureInfoVector_Destroy(std.texture_info_vector* self, CTextureManager.TextureInfo* _First, CTextureManager.TextureInfo* _Last)
    {
    }

    /// <summary>
    /// Copies the entries to _Ptr through the non-scalar route and returns the end of the copy.
    /// </summary>
    public static unsafe CTextureManager.TextureInfo* TextureInfoVector_UninitializedMove(std.texture_info_vector* self, CTextureManager.TextureInfo* _First, CTextureManager.TextureInfo* _Last, CTextureManager.TextureInfo* _Ptr)
    {
        return UninitializedCopyTextureInfos(_First, _Last, _Ptr, (std.texture_info_allocator*)self, new std._Nonscalar_ptr_iterator_tag());
    }

    [SpecialName]
    public static unsafe std.texture_info_vector_val* TextureInfoVectorVal_Construct(std.texture_info_vector_val* self, std.texture_info_allocator* _Al)
    {
        return self;
    }

    /// <summary>
    /// Returns the element address the iterator holds.
    /// </summary>
    public static unsafe CTextureManager.TextureInfo* TextureInfoVectorConstIterator_Dereference(std.texture_info_vector.const_iterator* self)
    {
        return *(CTextureManager.TextureInfo**)self;
    }

    public static unsafe CTextureManager.TextureInfo* TextureInfoVectorIterator_Dereference(std.texture_info_vector.iterator* self)
    {
        return *(CTextureManager.TextureInfo**)self;
    }

    [SpecialName]
    public static unsafe std.texture_info_vector.const_iterator* TextureInfoVectorConstIterator_Construct(std.texture_info_vector.const_iterator* self, CTextureManager.TextureInfo* _Ptr)
    {
        *(CTextureManager.TextureInfo**)self = _Ptr;
        return self;
    }

    /// <summary>
    /// Steps _Off entries of 72 bytes: 2 adds 144, -1 subtracts 72.
    /// </summary>
    public static unsafe std.texture_info_vector.const_iterator* TextureInfoVectorConstIterator_AddAssign(std.texture_info_vector.const_iterator* self, int _Off)
    {
        *(byte**)self += _Off * 72;
        return self;
    }

    /// <summary>
    /// Advances by one entry of 72 bytes.
    /// </summary>
    public static unsafe std.texture_info_vector.const_iterator* TextureInfoVectorConstIterator_Increment(std.texture_info_vector.const_iterator* self)
    {
        *(byte**)self += 72;
        return self;
    }

    /// <summary>
    /// Compares the held addresses only.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool TextureInfoVectorConstIterator_NotEquals(std.texture_info_vector.const_iterator* self, std.texture_info_vector.const_iterator* _Right)
    {
        return *(void**)self != *(void**)_Right;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool TextureInfoVectorConstIterator_Equals(std.texture_info_vector.const_iterator* self, std.texture_info_vector.const_iterator* _Right)
    {
        return *(void**)self == *(void**)_Right;
    }

    /// <summary>
    /// Divides the byte distance by 72. C# integer division truncates toward zero, so 144 bytes
    /// give 2 and -144 give -2.
    /// </summary>
    public static unsafe int TextureInfoVectorConstIterator_Difference(std.texture_info_vector.const_iterator* self, std.texture_info_vector.const_iterator* _Right)
    {
        return (int)(*(byte**)self - *(byte**)_Right) / 72;
    }

    /// <summary>
    /// The iterator is just the element address.
    /// </summary>
    [SpecialName]
    public static unsafe std.texture_info_vector.iterator* TextureInfoVectorIterator_Construct(std.texture_info_vector.iterator* self, CTextureManager.TextureInfo* _Ptr)
    {
        *(CTextureManager.TextureInfo**)self = _Ptr;
        return self;
    }

    /// <summary>
    /// Steps _Off entries of 72 bytes, like the const form.
    /// </summary>
    public static unsafe std.texture_info_vector.iterator* TextureInfoVectorIterator_AddAssign(std.texture_info_vector.iterator* self, int _Off)
    {
        *(byte**)self += _Off * 72;
        return self;
    }

    /// <summary>
    /// Holds no state and returns self.
    /// </summary>
    [SpecialName]
    public static unsafe std.texture_info_allocator* TextureInfoAllocator_Construct(std.texture_info_allocator* self)
    {
        return self;
    }

    [SpecialName]
    public static unsafe std.texture_info_allocator* TextureInfoAllocator_Construct(std.texture_info_allocator* self, std.texture_info_allocator* other)
    {
        return self;
    }

    /// <summary>
    /// Frees the block; count is ignored.
    /// </summary>
    public static unsafe void TextureInfoAllocator_Deallocate(std.texture_info_allocator* self, CTextureManager.TextureInfo* _Ptr, uint count)
    {
        delete(_Ptr);
    }

    /// <summary>
    /// Allocates _Count × 72 bytes.
    /// </summary>
    public static unsafe CTextureManager.TextureInfo* TextureInfoAllocator_Allocate(std.texture_info_allocator* self, uint _Count)
    {
        return (CTextureManager.TextureInfo*)@new(_Count * 72u);
    }

    /// <summary>
    /// Same limit as the vector.
    /// </summary>
    public static unsafe uint TextureInfoAllocator_MaxSize(std.texture_info_allocator* self)
    {
        return 59652323u;
    }

    public static unsafe void TextureInfoAllocator_Destroy(std.texture_info_allocator* self, CTextureManager.TextureInfo* _Ptr)
    {
    }

    /// <summary>
    /// Forwards with the non-scalar tag.
    /// </summary>
    public static unsafe void UninitializedFillTextureInfos(CTextureManager.TextureInfo* _First, uint _Count, CTextureManager.TextureInfo* _Val, std.texture_info_allocator* _Al)
    {
        UninitializedFillTextureInfos(_First, _Count, _Val, _Al, new std._Nonscalar_ptr_iterator_tag());
    }

    /// <summary>
    /// No-ops, since entries are released together with their buffer.
    /// </summary>
    public static unsafe void DestroyTextureInfos(CTextureManager.TextureInfo* _First, CTextureManager.TextureInfo* _Last, std.texture_info_allocator* _Al)
    {
    }

    public static unsafe void DestroyTextureInfos(CTextureManager.TextureInfo* _First, CTextureManager.TextureInfo* _Last, std.texture_info_allocator* _Al, std._Nonscalar_ptr_iterator_tag tag)
    {
    }

    /// <summary>
    /// Forwards with the non-scalar tag to the overload that does the copy.
    /// </summary>
    public static unsafe CTextureManager.TextureInfo* CopyTextureInfosBackward(CTextureManager.TextureInfo* _First, CTextureManager.TextureInfo* _Last, CTextureManager.TextureInfo* _Dest)
    {
        return CopyTextureInfosBackward(_First, _Last, _Dest, new std._Nonscalar_ptr_iterator_tag());
    }

    /// <summary>
    /// Allocates _Count entries of 72 bytes; the type argument only picks the overload.
    /// </summary>
    public static unsafe CTextureManager.TextureInfo* AllocateTextureInfos(uint _Count, CTextureManager.TextureInfo* type)
    {
        return (CTextureManager.TextureInfo*)@new(_Count * 72u);
    }

    /// <summary>
    /// Texture infos take the non-scalar tag.
    /// </summary>
    public static unsafe std._Nonscalar_ptr_iterator_tag TextureInfoPtrIteratorCategory(CTextureManager.TextureInfo** first, CTextureManager.TextureInfo** last)
    {
        return new std._Nonscalar_ptr_iterator_tag();
    }

    /// <summary>
    /// Forwards with the non-scalar tag.
    /// </summary>
    public static unsafe CTextureManager.TextureInfo* UninitializedCopyTextureInfos(CTextureManager.TextureInfo* _First, CTextureManager.TextureInfo* _Last, CTextureManager.TextureInfo* _Dest, std.texture_info_allocator* _Al)
    {
        return UninitializedCopyTextureInfos(_First, _Last, _Dest, _Al, new std._Nonscalar_ptr_iterator_tag());
    }

    /// <summary>
    /// No-op for a single entry.
    /// </summary>
    public static unsafe void DestroyTextureInfo(CTextureManager.TextureInfo* _Ptr)
    {
    }

    /// <summary>
    /// ID at 0, width and height as ushorts at 4 and 6, then the name from 8. The copy runs until
    /// it has written the terminator, with no bound, so a name must fit in the 64 bytes from offset
    /// 8 to the end of the 72-byte entry, terminator included. A null Name stores an empty string.
    /// </summary>
    [SpecialName]
    public static unsafe CTextureManager.TextureInfo* TextureInfo_Construct(CTextureManager.TextureInfo* self, uint ID, ushort Width, ushort Height, sbyte* Name)
    {
        *(uint*)self = ID;
        *(ushort*)((byte*)self + 4) = Width;
        *(ushort*)((byte*)self + 6) = Height;
        sbyte* target = (sbyte*)((byte*)self + 8);
        if (Name != null)
        {
            sbyte character;
            do
            {
                character = *Name++;
                *target++ = character;
            } while (character != 0);
        }
        else
        {
            *target = 0;
        }
        return self;
    }

    /// <summary>
    /// Nulls the texture vector pointers at 8, 16 and 24, so the manager starts with no textures.
    /// </summary>
    [SpecialName]
    public static unsafe CTextureManager* CTextureManager_Construct(CTextureManager* self)
    {
        *(long*)((byte*)self + 8) = 0;
        *(long*)((byte*)self + 16) = 0;
        *(long*)((byte*)self + 24) = 0;
        return self;
    }

    /// <summary>
    /// Counts 72-byte entries between begin and end; a null begin gives 0.
    /// </summary>
    public static unsafe uint CTextureManager_GetTextureCount(CTextureManager* self)
    {
        long* manager = (long*)self;
        return manager[1] == 0 ? 0u : (uint)((manager[2] - manager[1]) / 72);
    }

    /// <summary>
    /// Runs CTextureManager_Destruct, then frees self only when bit 0 of flags is set.
    /// </summary>
    public static unsafe void* CTextureManager_ScalarDelete(CTextureManager* self, uint flags)
    {
        CTextureManager_Destruct(self);
        if ((flags & 1u) != 0u)
        {
            delete(self);
        }
        return self;
    }

    /// <summary>
    /// Zeroes the float at 0 and the long at 8, then copies the name from 16 up to and including
    /// its terminator. Entries are 144 bytes, leaving 128 bytes for the name and terminator; null
    /// stores an empty name.
    /// </summary>
    [SpecialName]
    public static unsafe CProfiler.CProfileInfo* CProfileInfo_Construct(CProfiler.CProfileInfo* self, sbyte* Name)
    {
        *(float*)self = 0f;
        *(long*)((byte*)self + 8) = 0L;
        sbyte* target = (sbyte*)((byte*)self + 16);
        if (Name != null)
        {
            sbyte character;
            do
            {
                character = *Name++;
                *target++ = character;
            } while (character != 0);
        }
        else
        {
            *target = 0;
        }
        return self;
    }

    /// <summary>
    /// The profile vector starts at offset 8 of the profiler, putting begin at 16. Entries are 144
    /// bytes, so 432 bytes mean 3 profiles.
    /// </summary>
    public static unsafe uint CProfiler_GetProfileCount(CProfiler* self)
    {
        long* vector = (long*)((byte*)self + 8);
        return vector[1] == 0 ? 0u : (uint)((vector[2] - vector[1]) / 144);
    }

    /// <summary>
    /// Frees the profile buffer at 16, the vector's begin, and nulls begin, end and capacity.
    /// </summary>
    public static unsafe void CProfiler_Destruct(CProfiler* self)
    {
        void** fields = (void**)((byte*)self + 16);
        if (fields[0] != null)
        {
            delete(fields[0]);
        }
        fields[0] = null;
        fields[1] = null;
        fields[2] = null;
    }

    /// <summary>
    /// Runs CProfiler_Destruct, then frees self only when bit 0 of flags is set.
    /// </summary>
    public static unsafe void* CProfiler_ScalarDelete(CProfiler* self, uint flags)
    {
        CProfiler_Destruct(self);
        if ((flags & 1u) != 0u)
        {
            delete(self);
        }
        return self;
    }

    /// <summary>
    /// Nulls begin, end and capacity, giving an empty vector.
    /// </summary>
    [SpecialName]
    public static unsafe std.profile_info_vector* ProfileInfoVector_Construct(std.profile_info_vector* self)
    {
        *(long*)((byte*)self + 8) = 0;
        *(long*)((byte*)self + 16) = 0;
        *(long*)((byte*)self + 24) = 0;
        return self;
    }

    /// <summary>
    /// Frees the buffer if allocated and nulls the pointers.
    /// </summary>
    public static unsafe void ProfileInfoVector_Destruct(std.profile_info_vector* self)
    {
        void** fields = (void**)((byte*)self + 8);
        if (fields[0] != null)
        {
            delete(fields[0]);
        }
        fields[0] = null;
        fields[1] = null;
        fields[2] = null;
    }

    /// <summary>
    /// Same as ProfileInfoVector_Destruct.
    /// </summary>
    public static unsafe void ProfileInfoVector_Tidy(std.profile_info_vector* self)
    {
        void** fields = (void**)((byte*)self + 8);
        if (fields[0] != null)
        {
            delete(fields[0]);
        }
        fields[0] = null;
        fields[1] = null;
        fields[2] = null;
    }

    /// <summary>
    /// Entries are 144 bytes, so 288 bytes between begin and end give 2.
    /// </summary>
    public static unsafe uint ProfileInfoVector_Size(std.profile_info_vector* self)
    {
        long* vector = (long*)self;
        return vector[1] == 0 ? 0u : (uint)((vector[2] - vector[1]) / 144);
    }

    /// <summary>
    /// Capacity in 144-byte entries up to the pointer at 24.
    /// </summary>
    public static unsafe uint ProfileInfoVector_Capacity(std.profile_info_vector* self)
    {
        long* vector = (long*)self;
        return vector[1] == 0 ? 0u : (uint)((vector[3] - vector[1]) / 144);
    }

    /// <summary>
    /// Begin and end iterators hold raw element addresses.
    /// </summary>
    public static unsafe std.profile_info_vector.iterator* ProfileInfoVector_Begin(std.profile_info_vector* self, std.profile_info_vector.iterator* result)
    {
        *(void**)result = *(void**)((byte*)self + 8);
        return result;
    }

    public static unsafe std.profile_info_vector.iterator* ProfileInfoVector_End(std.profile_info_vector* self, std.profile_info_vector.iterator* result)
    {
        *(void**)result = *(void**)((byte*)self + 16);
        return result;
    }

    /// <summary>
    /// As in TextureInfoVector_Buy: 29826161 × 144 is 4294967184, the largest multiple of 144 that
    /// fits in 32 bits, and anything above goes to the length error.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool ProfileInfoVector_Buy(std.profile_info_vector* self, uint _Capacity)
    {
        byte** fields = (byte**)((byte*)self + 8);
        fields[0] = null;
        fields[1] = null;
        fields[2] = null;
        if (_Capacity == 0u)
        {
            return false;
        }
        if (29826161u < _Capacity)
        {
            ProfileInfoVector_ThrowLengthError(self);
        }
        uint size = _Capacity * 144u;
        byte* buffer = (byte*)@new(size);
        // Begin and end both start at the buffer, so the vector is empty.
        fields[0] = buffer;
        fields[1] = buffer;
        fields[2] = buffer + size;
        return true;
    }

    /// <summary>
    /// Fills _Count entries with copies of *_Val and returns _Ptr + _Count × 144 bytes.
    /// </summary>
    public static unsafe CProfiler.CProfileInfo* ProfileInfoVector_UninitializedFill(std.profile_info_vector* self, CProfiler.CProfileInfo* _Ptr, uint _Count, CProfiler.CProfileInfo* _Val)
    {
        UninitializedFillProfileInfos(_Ptr, _Count, _Val, (std.profile_info_allocator*)self, new std._Nonscalar_ptr_iterator_tag());
        return (CProfiler.CProfileInfo*)((byte*)_Ptr + _Count * 144u);
    }

    /// <summary>
    /// No-op for the entries.
    /// </summary>
    public static unsafe void ProfileInfoVector_Destroy(std.profile_info_vector* self, CProfiler.CProfileInfo* _First, CProfiler.CProfileInfo* _Last)
    {
    }

    public static unsafe uint ProfileInfoVector_MaxSize(std.profile_info_vector* self)
    {
        return 29826161u;
    }

    /// <summary>
    /// Copies the entries to _Ptr through the non-scalar route and returns the end of the copy.
    /// </summary>
    public static unsafe CProfiler.CProfileInfo* ProfileInfoVector_UninitializedMove(std.profile_info_vector* self, CProfiler.CProfileInfo* _First, CProfiler.CProfileInfo* _Last, CProfiler.CProfileInfo* _Ptr)
    {
        return UninitializedCopyProfileInfos(_First, _Last, _Ptr, (std.profile_info_allocator*)self, new std._Nonscalar_ptr_iterator_tag());
    }

    [SpecialName]
    public static unsafe std.profile_info_vector_val* ProfileInfoVectorVal_Construct(std.profile_info_vector_val* self, std.profile_info_allocator* _Al)
    {
        return self;
    }

    public static unsafe CProfiler.CProfileInfo* ProfileInfoVectorIterator_Dereference(std.profile_info_vector.iterator* self)
    {
        return *(CProfiler.CProfileInfo**)self;
    }

    [SpecialName]
    public static unsafe std.profile_info_vector.iterator* ProfileInfoVectorIterator_Construct(std.profile_info_vector.iterator* self, CProfiler.CProfileInfo* _Ptr)
    {
        *(CProfiler.CProfileInfo**)self = _Ptr;
        return self;
    }

    /// <summary>
    /// Steps _Off entries of 144 bytes.
    /// </summary>
    public static unsafe std.profile_info_vector.iterator* ProfileInfoVectorIterator_AddAssign(std.profile_info_vector.iterator* self, int _Off)
    {
        *(byte**)self += _Off * 144;
        return self;
    }

    public static unsafe CProfiler.CProfileInfo* ProfileInfoVectorConstIterator_Dereference(std.profile_info_vector.const_iterator* self)
    {
        return *(CProfiler.CProfileInfo**)self;
    }

    [SpecialName]
    public static unsafe std.profile_info_vector.const_iterator* ProfileInfoVectorConstIterator_Construct(std.profile_info_vector.const_iterator* self, CProfiler.CProfileInfo* _Ptr)
    {
        *(CProfiler.CProfileInfo**)self = _Ptr;
        return self;
    }

    /// <summary>
    /// Byte distance divided by 144, truncated toward zero.
    /// </summary>
    public static unsafe int ProfileInfoVectorConstIterator_Difference(std.profile_info_vector.const_iterator* self, std.profile_info_vector.const_iterator* _Right)
    {
        return (int)(*(byte**)self - *(byte**)_Right) / 144;
    }

    [SpecialName]
    public static unsafe std.profile_info_allocator* ProfileInfoAllocator_Construct(std.profile_info_allocator* self)
    {
        return self;
    }

    [SpecialName]
    public static unsafe std.profile_info_allocator* ProfileInfoAllocator_Construct(std.profile_info_allocator* self, std.profile_info_allocator* other)
    {
        return self;
    }

    /// <summary>
    /// Frees the block; count is ignored.
    /// </summary>
    public static unsafe void ProfileInfoAllocator_Deallocate(std.profile_info_allocator* self, CProfiler.CProfileInfo* _Ptr, uint count)
    {
        delete(_Ptr);
    }

    /// <summary>
    /// Allocates _Count × 144 bytes.
    /// </summary>
    public static unsafe CProfiler.CProfileInfo* ProfileInfoAllocator_Allocate(std.profile_info_allocator* self, uint _Count)
    {
        return (CProfiler.CProfileInfo*)@new(_Count * 144u);
    }

    public static unsafe uint ProfileInfoAllocator_MaxSize(std.profile_info_allocator* self)
    {
        return 29826161u;
    }

    public static unsafe void ProfileInfoAllocator_Destroy(std.profile_info_allocator* self, CProfiler.CProfileInfo* _Ptr)
    {
    }

    public static unsafe void UninitializedFillProfileInfos(CProfiler.CProfileInfo* _First, uint _Count, CProfiler.CProfileInfo* _Val, std.profile_info_allocator* _Al)
    {
        UninitializedFillProfileInfos(_First, _Count, _Val, _Al, new std._Nonscalar_ptr_iterator_tag());
    }

    public static unsafe void DestroyProfileInfos(CProfiler.CProfileInfo* _First, CProfiler.CProfileInfo* _Last, std.profile_info_allocator* _Al)
    {
    }

    public static unsafe void DestroyProfileInfos(CProfiler.CProfileInfo* _First, CProfiler.CProfileInfo* _Last, std.profile_info_allocator* _Al, std._Nonscalar_ptr_iterator_tag tag)
    {
    }

    public static unsafe CProfiler.CProfileInfo* CopyProfileInfosBackward(CProfiler.CProfileInfo* _First, CProfiler.CProfileInfo* _Last, CProfiler.CProfileInfo* _Dest)
    {
        return CopyProfileInfosBackward(_First, _Last, _Dest, new std._Nonscalar_ptr_iterator_tag());
    }

    public static unsafe CProfiler.CProfileInfo* AllocateProfileInfos(uint _Count, CProfiler.CProfileInfo* type)
    {
        return (CProfiler.CProfileInfo*)@new(_Count * 144u);
    }

    public static unsafe std._Nonscalar_ptr_iterator_tag ProfileInfoPtrIteratorCategory(CProfiler.CProfileInfo** first, CProfiler.CProfileInfo** last)
    {
        return new std._Nonscalar_ptr_iterator_tag();
    }

    public static unsafe CProfiler.CProfileInfo* UninitializedCopyProfileInfos(CProfiler.CProfileInfo* _First, CProfiler.CProfileInfo* _Last, CProfiler.CProfileInfo* _Dest, std.profile_info_allocator* _Al)
    {
        return UninitializedCopyProfileInfos(_First, _Last, _Dest, _Al, new std._Nonscalar_ptr_iterator_tag());
    }

    public static unsafe void DestroyProfileInfo(CProfiler.CProfileInfo* _Ptr)
    {
    }

    /// <summary>
    /// Same layout as the entity list: head node at 8 and count at 16, so an empty list is the head
    /// alone.
    /// </summary>
    [SpecialName]
    public static unsafe std.log_object_list* LogObjectList_Construct(std.log_object_list* self)
    {
        *(void**)((byte*)self + 8) = LogObjectList_BuyNode(self);
        *(int*)((byte*)self + 16) = 0;
        return self;
    }

    /// <summary>
    /// Clears the elements while the head still exists, then frees the head and nulls its field.
    /// </summary>
    public static unsafe void LogObjectList_Destruct(std.log_object_list* self)
    {
        LogObjectList_Clear(self);
        delete(*(void**)((byte*)self + 8));
        *(void**)((byte*)self + 8) = null;
    }

    /// <summary>
    /// Same steps as LogObjectList_Destruct.
    /// </summary>
    public static unsafe void LogObjectList_Tidy(std.log_object_list* self)
    {
        LogObjectList_Clear(self);
        delete(*(void**)((byte*)self + 8));
        *(void**)((byte*)self + 8) = null;
    }

    /// <summary>
    /// The head node is the end position.
    /// </summary>
    public static unsafe std.log_object_list.iterator* LogObjectList_End(std.log_object_list* self, std.log_object_list.iterator* result)
    {
        *(void**)result = *(void**)((byte*)self + 8);
        return result;
    }

    /// <summary>
    /// Reads the count at 16; the head node is not counted.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool LogObjectList_Empty(std.log_object_list* self)
    {
        return *(int*)((byte*)self + 16) == 0;
    }

    /// <summary>
    /// Reports 2^30 − 1 elements.
    /// </summary>
    public static unsafe uint LogObjectList_MaxSize(std.log_object_list* self)
    {
        return 1073741823u;
    }

    /// <summary>
    /// Returns the address of the log-object pointer slot at offset 16 of the current node.
    /// </summary>
    public static unsafe CLogObject** LogObjectListIterator_Dereference(std.log_object_list.iterator* self)
    {
        return (CLogObject**)(*(byte**)self + 16);
    }

    [SpecialName]
    public static unsafe std.log_object_list.iterator* LogObjectListIterator_Construct(std.log_object_list.iterator* self, std.log_object_list_nod._Node* _Pnode)
    {
        *(std.log_object_list_nod._Node**)self = _Pnode;
        return self;
    }

    /// <summary>
    /// Iterators compare by node address only.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool LogObjectListConstIterator_NotEquals(std.log_object_list.const_iterator* self, std.log_object_list.const_iterator* _Right)
    {
        return *(void**)self != *(void**)_Right;
    }

    public static unsafe CLogObject** LogObjectListConstIterator_Dereference(std.log_object_list.const_iterator* self)
    {
        return (CLogObject**)(*(byte**)self + 16);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool LogObjectListConstIterator_Equals(std.log_object_list.const_iterator* self, std.log_object_list.const_iterator* _Right)
    {
        return *(void**)self == *(void**)_Right;
    }

    [SpecialName]
    public static unsafe std.log_object_list.const_iterator* LogObjectListConstIterator_Construct(std.log_object_list.const_iterator* self, std.log_object_list_nod._Node* _Pnode)
    {
        *(std.log_object_list_nod._Node**)self = _Pnode;
        return self;
    }

    public static unsafe std.log_object_list_nod._Node* LogObjectListConstIterator_GetNode(std.log_object_list.const_iterator* self)
    {
        return *(std.log_object_list_nod._Node**)self;
    }

    /// <summary>
    /// Same 24-byte node layout as the entity list: next at 0, previous at 8, value at 16.
    /// </summary>
    public static unsafe std.log_object_list_nod._Node** LogObjectList_NextNode(std.log_object_list_nod._Node* _Pnode)
    {
        return (std.log_object_list_nod._Node**)_Pnode;
    }

    public static unsafe std.log_object_list_nod._Node** LogObjectList_PrevNode(std.log_object_list_nod._Node* _Pnode)
    {
        return (std.log_object_list_nod._Node**)((byte*)_Pnode + 8);
    }

    public static unsafe CLogObject** LogObjectList_NodeValue(std.log_object_list_nod._Node* _Pnode)
    {
        return (CLogObject**)((byte*)_Pnode + 16);
    }

    /// <summary>
    /// List base and allocator constructors hold no state and return self.
    /// </summary>
    [SpecialName]
    public static unsafe std.log_object_list_ptr* LogObjectListPtr_Construct(std.log_object_list_ptr* self, std.log_object_allocator* _Al)
    {
        return self;
    }

    [SpecialName]
    public static unsafe std.log_object_list_val* LogObjectListVal_Construct(std.log_object_list_val* self, std.log_object_allocator* _Al)
    {
        return self;
    }

    [SpecialName]
    public static unsafe std.log_object_list_nod* LogObjectListNod_Construct(std.log_object_list_nod* self, std.log_object_allocator* _Al)
    {
        return self;
    }

    [SpecialName]
    public static unsafe std.log_object_allocator* LogObjectAllocator_Construct(std.log_object_allocator* self)
    {
        return self;
    }

    [SpecialName]
    public static unsafe std.log_object_allocator* LogObjectAllocator_Construct(std.log_object_allocator* self, std.log_object_allocator* other)
    {
        return self;
    }

    public static unsafe uint LogObjectAllocator_MaxSize(std.log_object_allocator* self)
    {
        return 1073741823u;
    }

    /// <summary>
    /// Frees a node; count is ignored.
    /// </summary>
    public static unsafe void LogObjectNodeAllocator_Deallocate(std.log_object_node_allocator* self, std.log_object_list_nod._Node* _Ptr, uint count)
    {
        delete(_Ptr);
    }

    public static unsafe void LogObjectNodeAllocator_Destroy(std.log_object_node_allocator* self, std.log_object_list_nod._Node* _Ptr)
    {
    }

    /// <summary>
    /// Allocates _Count nodes of 24 bytes.
    /// </summary>
    public static unsafe std.log_object_list_nod._Node* LogObjectNodeAllocator_Allocate(std.log_object_node_allocator* self, uint _Count)
    {
        return (std.log_object_list_nod._Node*)@new(_Count * 24u);
    }

    [SpecialName]
    public static unsafe std.log_object_node_allocator* LogObjectNodeAllocator_Construct(std.log_object_node_allocator* self, std.log_object_allocator* other)
    {
        return self;
    }

    /// <summary>
    /// Copies the node pointer into _Ptr unless _Ptr is null.
    /// </summary>
    public static unsafe void LogObjectNodePtrAllocator_ConstructValue(std.log_object_nodeptr_allocator* self, std.log_object_list_nod._Node** _Ptr, std.log_object_list_nod._Node** _Val)
    {
        if (_Ptr != null)
        {
            *_Ptr = *_Val;
        }
    }

    public static unsafe void LogObjectNodePtrAllocator_DestroyValue(std.log_object_nodeptr_allocator* self, std.log_object_list_nod._Node** _Ptr)
    {
    }

    [SpecialName]
    public static unsafe std.log_object_nodeptr_allocator* LogObjectNodePtrAllocator_Construct(std.log_object_nodeptr_allocator* self, std.log_object_allocator* other)
    {
        return self;
    }

    /// <summary>
    /// Sets both links and stores the log-object pointer that _Myvalarg points to; the neighbouring
    /// nodes are not relinked.
    /// </summary>
    [SpecialName]
    public static unsafe std.log_object_list_nod._Node* LogObjectListNode_Construct(std.log_object_list_nod._Node* self, std.log_object_list_nod._Node* _Nextarg, std.log_object_list_nod._Node* _Prevarg, CLogObject** _Myvalarg)
    {
        *(std.log_object_list_nod._Node**)self = _Nextarg;
        *(std.log_object_list_nod._Node**)((byte*)self + 8) = _Prevarg;
        *(CLogObject**)((byte*)self + 16) = *_Myvalarg;
        return self;
    }

    public static unsafe void LogObjectNode_Destroy(std.log_object_list_nod._Node* _Ptr)
    {
    }

    /// <summary>
    /// Allocates _Count 24-byte nodes.
    /// </summary>
    public static unsafe std.log_object_list_nod._Node* AllocateLogObjectNodes(uint _Count, std.log_object_list_nod._Node* type)
    {
        return (std.log_object_list_nod._Node*)@new(_Count * 24u);
    }

    /// <summary>
    /// Guarded copy, as in LogObjectNodePtrAllocator_ConstructValue.
    /// </summary>
    public static unsafe void ConstructLogObjectNodePtr(std.log_object_list_nod._Node** _Ptr, std.log_object_list_nod._Node** _Val)
    {
        if (_Ptr != null)
        {
            *_Ptr = *_Val;
        }
    }

    public static unsafe void DestroyLogObjectNodePtr(std.log_object_list_nod._Node** _Ptr)
    {
    }

    /// <summary>
    /// Nulls the three package-vector pointers.
    /// </summary>
    [SpecialName]
    public static unsafe std.package_vector* PackageVector_Construct(std.package_vector* self)
    {
        *(long*)((byte*)self + 8) = 0;
        *(long*)((byte*)self + 16) = 0;
        *(long*)((byte*)self + 24) = 0;
        return self;
    }

    /// <summary>
    /// Frees the pointer buffer; the packages the pointers refer to are not freed here.
    /// </summary>
    public static unsafe void PackageVector_Destruct(std.package_vector* self)
    {
        void** fields = (void**)((byte*)self + 8);
        if (fields[0] != null)
        {
            delete(fields[0]);
        }
        fields[0] = null;
        fields[1] = null;
        fields[2] = null;
    }

    public static unsafe void PackageVector_Tidy(std.package_vector* self)
    {
        void** fields = (void**)((byte*)self + 8);
        if (fields[0] != null)
        {
            delete(fields[0]);
        }
        fields[0] = null;
        fields[1] = null;
        fields[2] = null;
    }

    public static unsafe void PackageVector_Deallocate(std.package_vector* self)
    {
        void** fields = (void**)((byte*)self + 8);
        if (fields[0] != null)
        {
            delete(fields[0]);
        }
        fields[0] = null;
        fields[1] = null;
        fields[2] = null;
    }

    /// <summary>
    /// Pointer elements are 8 bytes, so 24 bytes between begin and end give 3.
    /// </summary>
    public static unsafe uint PackageVector_Size(std.package_vector* self)
    {
        long* vector = (long*)self;
        return vector[1] == 0 ? 0u : (uint)((vector[2] - vector[1]) >> 3);
    }

    public static unsafe uint PackageVector_Capacity(std.package_vector* self)
    {
        long* vector = (long*)self;
        return vector[1] == 0 ? 0u : (uint)((vector[3] - vector[1]) >> 3);
    }

    public static unsafe std.package_vector.iterator* PackageVector_Begin(std.package_vector* self, std.package_vector.iterator* result)
    {
        *(void**)result = *(void**)((byte*)self + 8);
        return result;
    }

    public static unsafe std.package_vector.const_iterator* PackageVector_Begin(std.package_vector* self, std.package_vector.const_iterator* result)
    {
        *(void**)result = *(void**)((byte*)self + 8);
        return result;
    }

    public static unsafe std.package_vector.iterator* PackageVector_End(std.package_vector* self, std.package_vector.iterator* result)
    {
        *(void**)result = *(void**)((byte*)self + 16);
        return result;
    }

    /// <summary>
    /// Same scheme as StringVector_Buy: a zero request leaves the vector empty and returns false,
    /// more than 536870911 goes to the length error, and otherwise exactly _Capacity pointers are
    /// allocated.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool PackageVector_Buy(std.package_vector* self, uint _Capacity)
    {
        byte** fields = (byte**)((byte*)self + 8);
        fields[0] = null;
        fields[1] = null;
        fields[2] = null;
        if (_Capacity == 0u)
        {
            return false;
        }
        if (536870911u < _Capacity)
        {
            PackageVector_ThrowLengthError(self);
        }
        uint size = _Capacity * 8u;
        byte* buffer = (byte*)@new(size);
        // Begin and end both start at the buffer, so the vector is empty.
        fields[0] = buffer;
        fields[1] = buffer;
        fields[2] = buffer + size;
        return true;
    }

    /// <summary>
    /// Copies *_Val into _Count slots and returns the slot after the last.
    /// </summary>
    public static unsafe CPackage** PackageVector_UninitializedFill(std.package_vector* self, CPackage** _Ptr, uint _Count, CPackage** _Val)
    {
        UninitializedFillPackages(_Ptr, _Count, _Val, (std.package_allocator*)self, new std._Scalar_ptr_iterator_tag());
        return (CPackage**)((byte*)_Ptr + _Count * 8u);
    }

    public static unsafe uint PackageVector_MaxSize(std.package_vector* self)
    {
        return 1073741823u;
    }

    public static unsafe void PackageVector_Destroy(std.package_vector* self, CPackage** _First, CPackage** _Last)
    {
    }

    /// <summary>
    /// Copies the pointers bytewise to _Ptr and returns the end of the copy.
    /// </summary>
    public static unsafe CPackage** PackageVector_UninitializedMove(std.package_vector* self, CPackage** _First, CPackage** _Last, CPackage** _Ptr)
    {
        return UninitializedCopyPackages(_First, _Last, _Ptr, (std.package_allocator*)self, new std._Scalar_ptr_iterator_tag());
    }

    [SpecialName]
    public static unsafe std.package_vector_val* PackageVectorVal_Construct(std.package_vector_val* self, std.package_allocator* _Al)
    {
        return self;
    }

    [SpecialName]
    public static unsafe std.package_allocator* PackageAllocator_Construct(std.package_allocator* self)
    {
        return self;
    }

    [SpecialName]
    public static unsafe std.package_allocator* PackageAllocator_Construct(std.package_allocator* self, std.package_allocator* other)
    {
        return self;
    }

    /// <summary>
    /// Frees the buffer; count is ignored.
    /// </summary>
    public static unsafe void PackageAllocator_Deallocate(std.package_allocator* self, CPackage** _Ptr, uint count)
    {
        delete(_Ptr);
    }

    public static unsafe CPackage** PackageAllocator_Allocate(std.package_allocator* self, uint _Count)
    {
        return (CPackage**)@new(_Count << 3);
    }

    public static unsafe uint PackageAllocator_MaxSize(std.package_allocator* self)
    {
        return 1073741823u;
    }

    public static unsafe CPackage** PackageVectorConstIterator_Dereference(std.package_vector.const_iterator* self)
    {
        return *(CPackage***)self;
    }

    public static unsafe CPackage** PackageVectorIterator_Dereference(std.package_vector.iterator* self)
    {
        return *(CPackage***)self;
    }

    [SpecialName]
    public static unsafe std.package_vector.const_iterator* PackageVectorConstIterator_Construct(std.package_vector.const_iterator* self, CPackage** _Ptr)
    {
        *(CPackage***)self = _Ptr;
        return self;
    }

    /// <summary>
    /// Steps _Off pointers of 8 bytes.
    /// </summary>
    public static unsafe std.package_vector.const_iterator* PackageVectorConstIterator_AddAssign(std.package_vector.const_iterator* self, int _Off)
    {
        *(byte**)self += _Off << 3;
        return self;
    }

    /// <summary>
    /// Signed byte distance shifted right by 3.
    /// </summary>
    public static unsafe int PackageVectorConstIterator_Difference(std.package_vector.const_iterator* self, std.package_vector.const_iterator* _Right)
    {
        return (int)(*(byte**)self - *(byte**)_Right) >> 3;
    }

    [SpecialName]
    public static unsafe std.package_vector.iterator* PackageVectorIterator_Construct(std.package_vector.iterator* self, CPackage** _Ptr)
    {
        *(CPackage***)self = _Ptr;
        return self;
    }

    public static unsafe std.package_vector.iterator* PackageVectorIterator_AddAssign(std.package_vector.iterator* self, int _Off)
    {
        *(byte**)self += _Off << 3;
        return self;
    }

    public static unsafe void UninitializedFillPackages(CPackage** _First, uint _Count, CPackage** _Val, std.package_allocator* _Al)
    {
        UninitializedFillPackages(_First, _Count, _Val, _Al, new std._Scalar_ptr_iterator_tag());
    }

    /// <summary>
    /// Copies one package pointer into each of _Count slots.
    /// </summary>
    public static unsafe void UninitializedFillPackages(CPackage** _First, uint _Count, CPackage** _Val, std.package_allocator* allocator, std._Scalar_ptr_iterator_tag tag)
    {
        for (uint i = 0u; i < _Count; i++)
        {
            _First[i] = *_Val;
        }
    }

    public static unsafe void DestroyPackages(CPackage** _First, CPackage** _Last, std.package_allocator* _Al)
    {
    }

    public static unsafe void DestroyPackages(CPackage** _First, CPackage** _Last, std.package_allocator* _Al, std._Scalar_ptr_iterator_tag tag)
    {
    }

    /// <summary>
    /// Overwrites [_First, _Last) with *_Val.
    /// </summary>
    public static unsafe void FillPackages(CPackage** _First, CPackage** _Last, CPackage** _Val)
    {
        while (_First != _Last)
        {
            *_First = *_Val;
            _First++;
        }
    }

    public static unsafe void FillPackagesN(CPackage** _First, uint _Count, CPackage** _Val)
    {
        for (uint i = 0u; i < _Count; i++)
        {
            _First[i] = *_Val;
        }
    }

    public static unsafe CPackage** CopyPackagesBackward(CPackage** _First, CPackage** _Last, CPackage** _Dest)
    {
        return CopyPackagesBackward(_First, _Last, _Dest, new std._Scalar_ptr_iterator_tag());
    }

    /// <summary>
    /// Copies the range to end just before _Dest and returns its new start, as CopyStringsBackward
    /// does.
    /// </summary>
    public static unsafe CPackage** CopyPackagesBackward(CPackage** _First, CPackage** _Last, CPackage** _Dest, std._Scalar_ptr_iterator_tag tag)
    {
        uint size = (uint)(_Last - _First) * 8u;
        return (CPackage**)memmove((byte*)_Dest - size, _First, size);
    }

    public static unsafe CPackage** UninitializedCopyPackages(CPackage** _First, CPackage** _Last, CPackage** _Dest, std.package_allocator* _Al)
    {
        return UninitializedCopyPackages(_First, _Last, _Dest, _Al, new std._Scalar_ptr_iterator_tag());
    }

    /// <summary>
    /// Copies with memmove and returns _Dest plus the copied size.
    /// </summary>
    public static unsafe CPackage** UninitializedCopyPackages(CPackage** _First, CPackage** _Last, CPackage** _Dest, std.package_allocator* allocator, std._Scalar_ptr_iterator_tag tag)
    {
        uint size = (uint)(_Last - _First) * 8u;
        return (CPackage**)((byte*)memmove(_Dest, _First, size) + size);
    }

    public static unsafe CPackage** AllocatePackages(uint _Count, CPackage** type)
    {
        return (CPackage**)@new(_Count << 3);
    }

    public static unsafe std._Scalar_ptr_iterator_tag PackagePtrIteratorCategory(CPackage** first, CPackage** last)
    {
        return new std._Scalar_ptr_iterator_tag();
    }

    /// <summary>
    /// Scene info, freeze and sky switches are bytes 108, 109 and 110 of the engine, nonzero
    /// meaning on.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CBSPEngine_GetRenderSceneInfo(CBSPEngine* self)
    {
        return *((byte*)self + 108) != 0;
    }

    public static unsafe void CBSPEngine_SetRenderSceneInfo(CBSPEngine* self, [MarshalAs(UnmanagedType.U1)] bool bRenderSceneInfo)
    {
        *(bool*)((byte*)self + 108) = bRenderSceneInfo;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CBSPEngine_GetFreezeScene(CBSPEngine* self)
    {
        return *((byte*)self + 109) != 0;
    }

    public static unsafe void CBSPEngine_SetFreezeScene(CBSPEngine* self, [MarshalAs(UnmanagedType.U1)] bool bFreezeScene)
    {
        *(bool*)((byte*)self + 109) = bFreezeScene;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CBSPEngine_GetRenderSky(CBSPEngine* self)
    {
        return *((byte*)self + 110) != 0;
    }

    public static unsafe void CBSPEngine_SetRenderSky(CBSPEngine* self, [MarshalAs(UnmanagedType.U1)] bool bRenderSky)
    {
        *(bool*)((byte*)self + 110) = bRenderSky;
    }

    /// <summary>
    /// The camera pointer sits at 112, the slot CBSPEngine_MousePick also reads as a CCamera. The
    /// BSP at 200 and the CPTS at 208 are likewise plain stored pointers.
    /// </summary>
    public static unsafe CFreeLookCamera* CBSPEngine_GetCamera(CBSPEngine* self)
    {
        return *(CFreeLookCamera**)((byte*)self + 112);
    }

    public static unsafe CBSP* CBSPEngine_GetBSP(CBSPEngine* self)
    {
        return *(CBSP**)((byte*)self + 200);
    }

    public static unsafe CPTS* CBSPEngine_GetPTS(CBSPEngine* self)
    {
        return *(CPTS**)((byte*)self + 208);
    }

    /// <summary>
    /// Clears the texture manager at 128, destroys the text at 184 and unloads the sky at 192, the
    /// BSP at 200 and the CPTS at 208. Unlike CBSPEngine_UnloadMap it does not call MakeCurrent or
    /// ReleaseCurrent around this work.
    /// </summary>
    public static unsafe void CBSPEngine_Destroy(CBSPEngine* self)
    {
        CTextureManager_Clear(*(CTextureManager**)((byte*)self + 128));
        CText_Destroy(*(CText**)((byte*)self + 184));
        CSky_Unload(*(CSky**)((byte*)self + 192));
        CBSP_Unload(*(CBSP**)((byte*)self + 200));
        CPTS_Unload(*(CPTS**)((byte*)self + 208));
    }

    /// <summary>
    /// Forwards to the loaded byte of the BSP at 200.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CBSPEngine_IsMapLoaded(CBSPEngine* self)
    {
        return CBSP_GetLoaded(*(CBSP**)((byte*)self + 200));
    }

    /// <summary>
    /// Makes the engine's GL context current before releasing textures, sky, BSP and CPTS, and
    /// releases it afterwards; the MakeCurrent result is not checked. The text object at 184 is
    /// left as it is.
    /// </summary>
    public static unsafe void CBSPEngine_UnloadMap(CBSPEngine* self)
    {
        CEngine_MakeCurrent((CEngine*)self);
        CTextureManager_Clear(*(CTextureManager**)((byte*)self + 128));
        CSky_Unload(*(CSky**)((byte*)self + 192));
        CBSP_Unload(*(CBSP**)((byte*)self + 200));
        CPTS_Unload(*(CPTS**)((byte*)self + 208));
        CEngine_ReleaseCurrent((CEngine*)self);
    }

    /// <summary>
    /// Runs one pick pass in order: CMousePicker_Begin at the cursor with 3 and 3 as its last
    /// arguments, the perspective projection, the camera's view, a frustum update, the BSP's pick
    /// rendering, then CMousePicker_End, which stores the hit count and processes the hits.
    /// CBSP_ProcessPick runs last so it sees the finished pick result.
    /// </summary>
    public static unsafe void CBSPEngine_MousePick(CBSPEngine* self, int X, int Y)
    {
        CMousePicker_Begin(*(CMousePicker**)((byte*)self + 136), X, Y, 3, 3);
        CEngine_SetPerspective((CEngine*)self);
        CCamera_Look(*(CCamera**)((byte*)self + 112));
        CFrustum_Update(*(CFrustum**)((byte*)self + 120));
        CBSP_RenderPick(*(CBSP**)((byte*)self + 200));
        CMousePicker_End(*(CMousePicker**)((byte*)self + 136));
        CBSP_ProcessPick(*(CBSP**)((byte*)self + 200));
    }

    /// <summary>
    /// Base CEngine forms: IsMapLoaded always returns true, and UnloadMap and MousePick do nothing.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CEngine_IsMapLoaded(CEngine* self)
    {
        return true;
    }

    public static unsafe void CEngine_UnloadMap(CEngine* self)
    {
    }

    public static unsafe void CEngine_MousePick(CEngine* self, int X, int Y)
    {
    }

    /// <summary>
    /// Initialised is the byte at 16.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CEngine_GetInitialised(CEngine* self)
    {
        return *((byte*)self + 16) != 0;
    }

    /// <summary>
    /// Binds the GL context at 40 to the device context at 8 on the calling thread; true only when
    /// wglMakeCurrent returns exactly 1.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CEngine_MakeCurrent(CEngine* self)
    {
        return wglMakeCurrent(*(HDC__**)((byte*)self + 8), *(HGLRC__**)((byte*)self + 40)) == 1;
    }

    /// <summary>
    /// A null device and context detach whatever context is current on this thread.
    /// </summary>
    public static unsafe void CEngine_ReleaseCurrent(CEngine* self)
    {
        wglMakeCurrent(null, null);
    }

    /// <summary>
    /// Clears the byte at 24 only when the engine is initialised; otherwise nothing changes.
    /// </summary>
    public static unsafe void CEngine_Suspend(CEngine* self)
    {
        if (*((byte*)self + 16) != 0)
        {
            *((byte*)self + 24) = 0;
        }
    }

    /// <summary>
    /// Clears the color and depth buffers in one call using the combined mask.
    /// </summary>
    public static unsafe void CEngine_ClearBuffers(CEngine* self)
    {
        glClear(GL_COLOR_AND_DEPTH_BUFFER_BIT);
    }

    /// <summary>
    /// Flushes pending GL commands, then presents the back buffer of the device context at 8;
    /// CEngine_EndScene does the same.
    /// </summary>
    public static unsafe void CEngine_SwapBuffers(CEngine* self)
    {
        glFlush();
        SwapBuffers(*(HDC__**)((byte*)self + 8));
    }

    /// <summary>
    /// Clears both buffers and loads identity into the projection and then the modelview matrix,
    /// leaving modelview selected for the drawing that follows.
    /// </summary>
    public static unsafe void CEngine_BeginScene(CEngine* self)
    {
        glClear(GL_COLOR_AND_DEPTH_BUFFER_BIT);
        glMatrixMode(GL_PROJECTION);
        glLoadIdentity();
        glMatrixMode(GL_MODELVIEW);
        glLoadIdentity();
    }

    /// <summary>
    /// Switches to a pixel-space view. The floats at 32 and 36 give width and height, and
    /// gluOrtho2D puts the top at -0.5 and the bottom at height − 0.5, so Y grows downward and
    /// integer coordinates hit pixel centres. For 640 by 480 the bounds are -0.5 to 639.5 across
    /// and 479.5 to -0.5 down. Both matrices are pushed, and depth testing and culling are turned
    /// off; pair every call with CEngine_End2D.
    /// </summary>
    public static unsafe void CEngine_Begin2D(CEngine* self)
    {
        float* engine = (float*)self;
        glMatrixMode(GL_PROJECTION);
        glPushMatrix();
        glLoadIdentity();
        gluOrtho2D(-0.5, engine[8] - 0.5, engine[9] - 0.5, -0.5);
        glMatrixMode(GL_MODELVIEW);
        glPushMatrix();
        glLoadIdentity();
        glDisable(GL_DEPTH_TEST);
        glDisable(GL_CULL_FACE);
    }

    /// <summary>
    /// Pops modelview first, since Begin2D left modelview selected, then projection, and ends in
    /// modelview mode. Depth testing and culling stay off, so callers turn them back on when they
    /// need them.
    /// </summary>
    public static unsafe void CEngine_End2D(CEngine* self)
    {
        glPopMatrix();
        glMatrixMode(GL_PROJECTION);
        glPopMatrix();
        glMatrixMode(GL_MODELVIEW);
    }

    /// <summary>
    /// Same as CEngine_SwapBuffers.
    /// </summary>
    public static unsafe void CEngine_EndScene(CEngine* self)
    {
        glFlush();
        SwapBuffers(*(HDC__**)((byte*)self + 8));
    }

    /// <summary>
    /// glGetString needs a current context, so the context is bound for the query and released
    /// afterwards.
    /// </summary>
    public static unsafe sbyte* CEngine_GetExtensions(CEngine* self)
    {
        wglMakeCurrent(*(HDC__**)((byte*)self + 8), *(HGLRC__**)((byte*)self + 40));
        byte* extensions = glGetString(GL_EXTENSIONS);
        wglMakeCurrent(null, null);
        return (sbyte*)extensions;
    }

    /// <summary>
    /// The frustum starts with six planes of four floats, a, b, c and d. A point is rejected as
    /// soon as a·x + b·y + c·z + d is zero or less for any plane, so points on a plane count as
    /// outside. With plane (0, 0, 1, -10), z = 10 is rejected and z = 11 passes.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CFrustum_ContainsPoint(CFrustum* self, CVector3* Vector)
    {
        float* v = (float*)Vector;
        for (int i = 0; i < 6; i++)
        {
            float* plane = (float*)self + i * 4;
            if (plane[0] * v[0] + plane[1] * v[1] + plane[2] * v[2] + plane[3] <= 0f)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Rejects the sphere when its centre lies at −radius or less from any plane. With plane (0, 0,
    /// 1, -10), a centre at z = 8 gives -2, which passes for radius 3 but fails for radius 2. The
    /// value is a true distance only when the plane normals have unit length.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CFrustum_ContainsSphere(CFrustum* self, CBoundingSphere* BoundingSphere)
    {
        float* sphere = (float*)BoundingSphere;
        float limit = -sphere[3];
        for (int i = 0; i < 6; i++)
        {
            float* plane = (float*)self + i * 4;
            if (plane[0] * sphere[0] + plane[1] * sphere[1] + plane[2] * sphere[2] + plane[3] <= limit)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// For each plane, evaluates the plane at all eight box corners built from the Min and Max
    /// slots; the plane rejects the box only when every corner gives zero or less. A box outside
    /// only across two planes together still passes, so the test may keep hidden boxes but never
    /// rejects one with a point strictly inside every plane.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CFrustum_ContainsBox(CFrustum* self, CBoundingBox* BoundingBox)
    {
        float* box = (float*)BoundingBox;
        for (int i = 0; i < 6; i++)
        {
            float* plane = (float*)self + i * 4;
            float minX = plane[0] * box[0];
            float maxX = plane[0] * box[3];
            float minY = plane[1] * box[1];
            float maxY = plane[1] * box[4];
            float minZ = plane[2] * box[2];
            float maxZ = plane[2] * box[5];
            float d = plane[3];
            if (minX + minY + minZ + d > 0f || maxX + minY + minZ + d > 0f ||
                minX + maxY + minZ + d > 0f || maxX + maxY + minZ + d > 0f ||
                minX + minY + maxZ + d > 0f || maxX + minY + maxZ + d > 0f ||
                minX + maxY + maxZ + d > 0f || maxX + maxY + maxZ + d > 0f)
            {
                continue;
            }
            return false;
        }
        return true;
    }

    /// <summary>
    /// Stores the buffer size at 0 and allocates uiBufferSize four-byte entries at 8 for the
    /// selection results; the hit count at 16 and the selection at 20 are filled later.
    /// </summary>
    [SpecialName]
    public static unsafe CMousePicker* CMousePicker_Construct(CMousePicker* self, uint uiBufferSize)
    {
        *(uint*)self = uiBufferSize;
        *(void**)((byte*)self + 8) = @new(uiBufferSize << 2);
        return self;
    }

    /// <summary>
    /// Frees the selection buffer; the picker's own memory is freed by CMousePicker_ScalarDelete
    /// when bit 0 of flags is set.
    /// </summary>
    public static unsafe void CMousePicker_Destruct(CMousePicker* self)
    {
        delete(*(void**)((byte*)self + 8));
    }

    /// <summary>
    /// Pops the projection matrix, which must have been pushed before the pick rendering, and
    /// returns to modelview. glRenderMode(GL_RENDER) leaves selection mode and returns the hit
    /// count, stored at 16, which is negative if the selection buffer overflowed.
    /// CMousePicker_ProcessHits then works on the filled buffer.
    /// </summary>
    public static unsafe void CMousePicker_End(CMousePicker* self)
    {
        glMatrixMode(GL_PROJECTION);
        glPopMatrix();
        glMatrixMode(GL_MODELVIEW);
        glFlush();
        *(int*)((byte*)self + 16) = glRenderMode(GL_RENDER);
        CMousePicker_ProcessHits(self);
    }

    /// <summary>
    /// True only for a positive hit count, so an overflow count of -1 reads as no hit.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CMousePicker_HasHit(CMousePicker* self)
    {
        return *(int*)((byte*)self + 16) > 0;
    }

    /// <summary>
    /// Returns the selection at 20 when there were hits, else uint.MaxValue; a hit count of -1 also
    /// gives uint.MaxValue.
    /// </summary>
    public static unsafe uint CMousePicker_GetSelection(CMousePicker* self)
    {
        if (*(int*)((byte*)self + 16) > 0)
        {
            return (uint)*(int*)((byte*)self + 20);
        }
        return uint.MaxValue;
    }

    /// <summary>
    /// Runs CMousePicker_Destruct, then frees self only when bit 0 of flags is set.
    /// </summary>
    public static unsafe void* CMousePicker_ScalarDelete(CMousePicker* self, uint flags)
    {
        CMousePicker_Destruct(self);
        if ((flags & 1u) != 0u)
        {
            delete(self);
        }
        return self;
    }

    /// <summary>
    /// Zeroes the total time at 0 and the frame time at 4, sets the long at 8 to 1 and the longs at
    /// 16 and 24 to 0. The long at 32 is preset to 1 and then overwritten with the counter
    /// frequency.
    /// </summary>
    [SpecialName]
    public static unsafe CPerformanceCounter* CPerformanceCounter_Construct(CPerformanceCounter* self)
    {
        byte* counter = (byte*)self;
        *(float*)(counter + 4) = 0f;
        *(float*)counter = 0f;
        *(long*)(counter + 8) = 1L;
        *(long*)(counter + 16) = 0L;
        *(long*)(counter + 24) = 0L;
        *(long*)(counter + 32) = 1L;
        QueryPerformanceFrequency((_LARGE_INTEGER*)(counter + 32));
        return self;
    }

    /// <summary>
    /// Zeroes both times, sets the long at 8 back to 1 and samples the counter once into 16,
    /// copying it to 24 so both stored ticks start equal.
    /// </summary>
    public static unsafe void CPerformanceCounter_Reset(CPerformanceCounter* self)
    {
        byte* counter = (byte*)self;
        *(float*)(counter + 4) = 0f;
        *(float*)counter = 0f;
        *(long*)(counter + 8) = 1L;
        QueryPerformanceCounter((_LARGE_INTEGER*)(counter + 16));
        *(long*)(counter + 24) = *(long*)(counter + 16);
    }

    /// <summary>
    /// Returns the float at 0, which CPerformanceCounter_Reset sets to 0.
    /// </summary>
    public static unsafe float CPerformanceCounter_GetTotalTime(CPerformanceCounter* self)
    {
        return *(float*)self;
    }

    /// <summary>
    /// Returns the frame time float at 4.
    /// </summary>
    public static unsafe float CPerformanceCounter_GetFrameTime(CPerformanceCounter* self)
    {
        return *(float*)((byte*)self + 4);
    }

    /// <summary>
    /// Clears the loaded byte, the count at 4 and the vertex pointer at 8, and stores the log
    /// pointer at 16.
    /// </summary>
    [SpecialName]
    public static unsafe CPTS* CPTS_Construct(CPTS* self, CLog* Log)
    {
        *(byte*)self = 0;
        *(int*)((byte*)self + 4) = 0;
        *(long*)((byte*)self + 8) = 0;
        *(CLog**)((byte*)self + 16) = Log;
        return self;
    }

    /// <summary>
    /// Releases its data through CPTS_Unload.
    /// </summary>
    public static unsafe void CPTS_Destruct(CPTS* self)
    {
        CPTS_Unload(self);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CPTS_GetLoaded(CPTS* self)
    {
        return *(byte*)self != 0;
    }

    /// <summary>
    /// Draws only when loaded. Vertices are 16 bytes each, three position floats at 0 and four
    /// color bytes at 12, so both array pointers use a 16-byte stride over the same buffer. The
    /// count at 4 is drawn as one connected line strip. Depth testing is on, with LEQUAL, only for
    /// this draw, and both client arrays are disabled again afterwards.
    /// </summary>
    public static unsafe void CPTS_Render(CPTS* self)
    {
        if (*(byte*)self != 0)
        {
            byte* points = *(byte**)((byte*)self + 8);
            glEnable(GL_DEPTH_TEST);
            glDepthFunc(GL_LEQUAL);
            glEnableClientState(GL_VERTEX_ARRAY);
            glVertexPointer(3, GL_FLOAT, 16, points);
            glEnableClientState(GL_COLOR_ARRAY);
            glColorPointer(4, GL_UNSIGNED_BYTE, 16, points + 12);
            glDrawArrays(GL_LINE_STRIP, 0, *(int*)((byte*)self + 4));
            glDisableClientState(GL_COLOR_ARRAY);
            glDisableClientState(GL_VERTEX_ARRAY);
            glDisable(GL_DEPTH_TEST);
        }
    }

    /// <summary>
    /// Runs CPTS_Destruct, then frees self only when bit 0 of flags is set.
    /// </summary>
    public static unsafe void* CPTS_ScalarDelete(CPTS* self, uint flags)
    {
        CPTS_Destruct(self);
        if ((flags & 1u) != 0u)
        {
            delete(self);
        }
        return self;
    }

    /// <summary>
    /// Clears only the loaded byte and stores the log, resource locator and texture manager
    /// pointers at 32, 40 and 48; the six texture ids from offset 4 are not set here.
    /// </summary>
    [SpecialName]
    public static unsafe CSky* CSky_Construct(CSky* self, CLog* Log, CResourceLocator* ResourceLocator, CTextureManager* TextureManager)
    {
        *(byte*)self = 0;
        *(CLog**)((byte*)self + 32) = Log;
        *(CResourceLocator**)((byte*)self + 40) = ResourceLocator;
        *(CTextureManager**)((byte*)self + 48) = TextureManager;
        return self;
    }

    /// <summary>
    /// Loaded is byte 0.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CSky_GetLoaded(CSky* self)
    {
        return *(byte*)self != 0;
    }

    /// <summary>
    /// Draws a cube of half-size fDistance centred on Position, with one texture per face from the
    /// six ids starting at offset 4. Depth testing is turned off and depth writes masked, so the
    /// sky leaves no depth and later geometry draws over it. The depth mask is restored and
    /// texturing disabled at the end, but depth testing is left off.
    /// </summary>
    public static unsafe void CSky_Render(CSky* self, CVector3* Position, float fDistance)
    {
        if (*(byte*)self == 0)
        {
            return;
        }
        uint* textures = (uint*)((byte*)self + 4);
        float* position = (float*)Position;
        // near is −fDistance and far is +fDistance; they are the cube's low and high coordinate on
        // every axis, not depth planes.
        float near = -fDistance;
        float far = fDistance;

        glEnable(GL_TEXTURE_2D);
        glDisable(GL_DEPTH_TEST);
        glDepthMask(0);
        glPushMatrix();
        glTranslatef(position[0], position[1], position[2]);
        glColor4ub(255, 255, 255, 0);

        // Face at Y = −fDistance.
        glBindTexture(GL_TEXTURE_2D, textures[0]);
        glBegin(GL_QUADS);
        glTexCoord2f(1f, 0f);
        glVertex3f(near, near, near);
        glTexCoord2f(1f, 1f);
        glVertex3f(near, near, far);
        glTexCoord2f(0f, 1f);
        glVertex3f(far, near, far);
        glTexCoord2f(0f, 0f);
        glVertex3f(far, near, near);
        glEnd();

        // Face at Y = +fDistance.
        glBindTexture(GL_TEXTURE_2D, textures[1]);
        glBegin(GL_QUADS);
        glTexCoord2f(0f, 0f);
        glVertex3f(near, far, near);
        glTexCoord2f(0f, 1f);
        glVertex3f(near, far, far);
        glTexCoord2f(1f, 1f);
        glVertex3f(far, far, far);
        glTexCoord2f(1f, 0f);
        glVertex3f(far, far, near);
        glEnd();

        // Face at X = +fDistance.
        glBindTexture(GL_TEXTURE_2D, textures[2]);
        glBegin(GL_QUADS);
        glTexCoord2f(1f, 0f);
        glVertex3f(far, near, near);
        glTexCoord2f(0f, 0f);
        glVertex3f(far, far, near);
        glTexCoord2f(0f, 1f);
        glVertex3f(far, far, far);
        glTexCoord2f(1f, 1f);
        glVertex3f(far, near, far);
        glEnd();

        // Face at X = −fDistance.
        glBindTexture(GL_TEXTURE_2D, textures[3]);
        glBegin(GL_QUADS);
        glTexCoord2f(0f, 0f);
        glVertex3f(near, near, near);
        glTexCoord2f(1f, 0f);
        glVertex3f(near, far, near);
        glTexCoord2f(1f, 1f);
        glVertex3f(near, far, far);
        glTexCoord2f(0f, 1f);
        glVertex3f(near, near, far);
        glEnd();

        // Face at Z = +fDistance.
        glBindTexture(GL_TEXTURE_2D, textures[4]);
        glBegin(GL_QUADS);
        glTexCoord2f(1f, 0f);
        glVertex3f(far, near, far);
        glTexCoord2f(0f, 0f);
        glVertex3f(far, far, far);
        glTexCoord2f(0f, 1f);
        glVertex3f(near, far, far);
        glTexCoord2f(1f, 1f);
        glVertex3f(near, near, far);
        glEnd();

        // Face at Z = −fDistance.
        glBindTexture(GL_TEXTURE_2D, textures[5]);
        glBegin(GL_QUADS);
        glTexCoord2f(1f, 0f);
        glVertex3f(near, near, near);
        glTexCoord2f(0f, 0f);
        glVertex3f(near, far, near);
        glTexCoord2f(0f, 1f);
        glVertex3f(far, far, near);
        glTexCoord2f(1f, 1f);
        glVertex3f(far, near, near);
        glEnd();

        // Pops the translation pushed above.
        glPopMatrix();
        glDepthMask(1);
        glDisable(GL_TEXTURE_2D);
    }

    public static unsafe void* CSky_ScalarDelete(CSky* self, uint flags)
    {
        CSky_Destruct(self);
        if ((flags & 1u) != 0u)
        {
            delete(self);
        }
        return self;
    }

    /// <summary>
    /// When created, frees the 96 display lists starting at the base stored at 4 and clears the
    /// created flag and base; a text object that was never created is left alone. CText_Destroy
    /// does the same.
    /// </summary>
    public static unsafe void CText_Destruct(CText* self)
    {
        if (*(byte*)self != 0)
        {
            glDeleteLists((uint)*(int*)((byte*)self + 4), 96);
            *(byte*)self = 0;
            *(int*)((byte*)self + 4) = 0;
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CText_Create(CText* self, sbyte* cFontName, int iWidth, int iHeight)
    {
        // Destroys any earlier font first, so calling Create twice does not keep the old lists.
        CText_Destroy(self);
        *(byte*)self = 1;
        *(int*)((byte*)self + 4) = (int)glGenLists(96);
        // A negative height asks GDI to match the character height rather than the cell height,
        // and weight 700 is bold.
        HFONT__* font = CreateFontA(-iHeight, iWidth, 0, 0, 700, 0u, 0u, 0u, 0u, 4u, 0u, 4u, 0u, cFontName);
        if (font == null)
        {
            CText_Destroy(self);
            return false;
        }
        // The glyph bitmaps are built on the device context of the current GL context, so a
        // context must be current; without one the font is deleted and false returned.
        HDC__* deviceContext = wglGetCurrentDC();
        if (deviceContext == null)
        {
            DeleteObject(font);
            CText_Destroy(self);
            return false;
        }
        HFONT__* previousFont = (HFONT__*)SelectObject(deviceContext, font);
        // Glyphs for codes 32 through 127 fill the 96 lists. On failure the previous font is
        // selected again and the new one deleted before the lists are freed.
        if (wglUseFontBitmapsA(deviceContext, 32u, 96u, (uint)*(int*)((byte*)self + 4)) == 0)
        {
            SelectObject(deviceContext, previousFont);
            DeleteObject(font);
            CText_Destroy(self);
            return false;
        }
        // The glyphs now live in the display lists, so the font is deselected and deleted; width
        // and height are kept at 8 and 12 for rendering.
        SelectObject(deviceContext, previousFont);
        DeleteObject(font);
        *(int*)((byte*)self + 8) = iWidth;
        *(int*)((byte*)self + 12) = iHeight;
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CText_GetCreated(CText* self)
    {
        return *(byte*)self != 0;
    }

    public static unsafe void CText_Destroy(CText* self)
    {
        if (*(byte*)self != 0)
        {
            glDeleteLists((uint)*(int*)((byte*)self + 4), 96);
            *(byte*)self = 0;
            *(int*)((byte*)self + 4) = 0;
        }
    }

    /// <summary>
    /// Does nothing unless created. The list base is the stored base minus 32, so character code c
    /// calls list base + c − 32: 'A', code 65, uses base + 33. Codes outside 32 to 127 fall outside
    /// the 96 lists. The raster Y is iYPos plus the font height, putting the baseline one line
    /// below iYPos. The list base is saved and restored through GL_LIST_BIT, and the raster
    /// position is reset to (0, 0) afterwards.
    /// </summary>
    public static unsafe void CText_Render(CText* self, sbyte* cText, int iXPos, int iYPos, CColor* Color)
    {
        if (*(byte*)self != 0)
        {
            byte* color = (byte*)Color;
            // Only red, green and blue are used; the alpha byte is ignored.
            glColor3ub(color[0], color[1], color[2]);
            glRasterPos2i(iXPos, *(int*)((byte*)self + 12) + iYPos);
            glPushAttrib(GL_LIST_BIT);
            glListBase((uint)(*(int*)((byte*)self + 4) - 32));
            glCallLists((int)strlen(cText), GL_UNSIGNED_BYTE, cText);
            glPopAttrib();
            glRasterPos2i(0, 0);
        }
    }

    /// <summary>
    /// Runs CText_Destruct, then frees self only when bit 0 of flags is set.
    /// </summary>
    public static unsafe void* CText_ScalarDelete(CText* self, uint flags)
    {
        CText_Destruct(self);
        if ((flags & 1u) != 0u)
        {
            delete(self);
        }
        return self;
    }

    /// <summary>
    /// Floats 1 to 3 hold the eye position, 4 to 6 the target and 7 to 9 the up vector, matching
    /// the byte offsets 4, 16 and 28 that the getters below copy from.
    /// </summary>
    public static unsafe void CCamera_Look(CCamera* self)
    {
        float* camera = (float*)self;
        gluLookAt(camera[1], camera[2], camera[3], camera[4], camera[5], camera[6], camera[7], camera[8], camera[9]);
    }

    public static unsafe CVector3* CCamera_GetPosition(CCamera* self, CVector3* result)
    {
        float* source = (float*)((byte*)self + 4);
        float* target = (float*)result;
        target[0] = source[0];
        target[1] = source[1];
        target[2] = source[2];
        return result;
    }

    public static unsafe CVector3* CCamera_GetTarget(CCamera* self, CVector3* result)
    {
        float* source = (float*)((byte*)self + 16);
        float* target = (float*)result;
        target[0] = source[0];
        target[1] = source[1];
        target[2] = source[2];
        return result;
    }

    public static unsafe CVector3* CCamera_GetUp(CCamera* self, CVector3* result)
    {
        float* source = (float*)((byte*)self + 28);
        float* target = (float*)result;
        target[0] = source[0];
        target[1] = source[1];
        target[2] = source[2];
        return result;
    }

    /// <summary>
    /// The two angles are floats at offset 48, indexes 12 and 13 of the camera viewed as floats.
    /// </summary>
    public static unsafe CVector2* CFreeLookCamera_GetAngles(CFreeLookCamera* self, CVector2* result)
    {
        float* source = (float*)((byte*)self + 48);
        float* target = (float*)result;
        target[0] = source[0];
        target[1] = source[1];
        return result;
    }

    /// <summary>
    /// Subtracts fAngleX × fTimeElapsed from the first angle and adds fAngleY × fTimeElapsed to the
    /// second, which is clamped to ±1.5: a second angle of 1.4 with fAngleY 2 over 0.1 becomes 1.6
    /// and is clamped to 1.5. The target is then recomputed from the new angles.
    /// </summary>
    public static unsafe void CFreeLookCamera_Rotate(CFreeLookCamera* self, float fAngleX, float fAngleY, float fTimeElapsed)
    {
        float* angles = (float*)((byte*)self + 48);
        angles[0] = angles[0] - fAngleX * fTimeElapsed;
        float angleY = fAngleY * fTimeElapsed + angles[1];
        angles[1] = angleY;
        if (angleY > 1.5f)
        {
            angles[1] = 1.5f;
        }
        if (angles[1] < -1.5f)
        {
            angles[1] = -1.5f;
        }
        CFreeLookCamera_UpdateTarget(self);
    }

    /// <summary>
    /// Same as the timed overload with the deltas applied unscaled; the second angle is clamped to
    /// ±1.5 the same way.
    /// </summary>
    public static unsafe void CFreeLookCamera_Rotate(CFreeLookCamera* self, float fAngleX, float fAngleY)
    {
        float* angles = (float*)((byte*)self + 48);
        angles[0] = angles[0] - fAngleX;
        float angleY = fAngleY + angles[1];
        angles[1] = angleY;
        if (angleY > 1.5f)
        {
            angles[1] = 1.5f;
        }
        if (angles[1] < -1.5f)
        {
            angles[1] = -1.5f;
        }
        CFreeLookCamera_UpdateTarget(self);
    }

    /// <summary>
    /// Scales walk and strafe by the elapsed time and forwards to the two-argument Move.
    /// </summary>
    public static unsafe void CFreeLookCamera_Move(CFreeLookCamera* self, float fWalk, float fStrafe, float fTimeElapsed)
    {
        CFreeLookCamera_Move(self, fWalk * fTimeElapsed, fStrafe * fTimeElapsed);
    }

    /// <summary>
    /// Places the target one unit from the eye horizontally, at the cosine and sine of the first
    /// angle on X and Y, and lowers Z by the tangent of the second angle. With both angles 0 the
    /// target is one unit along +X at eye height. The ±1.5 clamp keeps the tangent finite, about
    /// 14.1 at the limit.
    /// </summary>
    public static unsafe void CFreeLookCamera_UpdateTarget(CFreeLookCamera* self)
    {
        float* camera = (float*)self;
        camera[4] = (float)Math.Cos((double)camera[12]) + camera[1];
        camera[5] = (float)Math.Sin((double)camera[12]) + camera[2];
        camera[6] = camera[3] - (float)Math.Tan((double)camera[13]);
    }
}
