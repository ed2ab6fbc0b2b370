// Stand-in for the parts of the C++ standard library (wide string and vector of wchar_t, their
// allocators and iterators) that Module1 calls: the type shapes and the helpers, members only as
// Module1 touches them.
using System;

namespace std
{
    internal struct allocator { }
    internal struct _Scalar_ptr_iterator_tag { }
    internal struct _Nonscalar_ptr_iterator_tag { }
    internal struct random_access_iterator_tag { }

    /// <summary>Iterator of a wide string; the element pointer comes first.</summary>
    internal unsafe struct _String_const_iterator { internal char* _Ptr; }

    internal unsafe struct _String_iterator { internal char* _Ptr; }

    /// <summary>Vector of wchar_t.</summary>
    internal unsafe struct vector
    {
        internal char* _Myfirst;
        internal char* _Mylast;
        internal char* _Myend;
        internal allocator _Alval;
    }

    /// <summary>Wide string: up to 7 chars stay in the buffer, longer ones take a heap block.</summary>
    internal unsafe struct wstring
    {
        internal fixed char _Buf[8];
        internal uint _Mysize;
        internal uint _Myres;
        internal allocator _Alval;
    }
}

internal unsafe partial class Module1
{
    internal const uint npos = uint.MaxValue;

    internal static uint max_size(std.allocator* a) => uint.MaxValue / 2;

    internal static uint capacity(std.vector* a) => (uint)(a->_Myend - a->_Myfirst);

    internal static std._Scalar_ptr_iterator_tag _Ptr_cat(char* a, char* b) => default;

    internal static void _Compat(std._String_const_iterator* left, std._String_const_iterator* _Right)
    {
    }

    internal static std._String_const_iterator* Increment(std._String_const_iterator* a)
    {
        ++a->_Ptr;
        return a;
    }

    internal static void construct(std.allocator* _Alval, char* _Pdest, char* _Src) => *_Pdest = *_Src;

    internal static void swap(char* _Left, char* _Right)
    {
        char _Tmp = *_Left;
        *_Left = *_Right;
        *_Right = _Tmp;
    }

    internal static void _Destroy(char* _Ptr)
    {
    }

    internal static char* _Uninitialized_copy(std._String_iterator _First, std._String_iterator _Last, char* _Ptr, std.allocator* _Al)
    {
        for (; _First._Ptr != _Last._Ptr; ++_First._Ptr, ++_Ptr)
            construct(_Al, _Ptr, _First._Ptr);
        return _Ptr;
    }

    internal static void Construct(std.allocator* _Dest, std.allocator* _Src) => *_Dest = *_Src;

    internal static char* c_str(std.wstring* a) => a->_Myres < 8 ? a->_Buf : *(char**)a->_Buf;

    internal static std.wstring* assign(std.wstring* a, std.wstring* _Right, uint _Roff, uint _Count)
    {
        if (_Right->_Mysize < _Roff)
            throw new ArgumentOutOfRangeException(nameof(_Roff));
        uint _Num = Math.Min(_Count, _Right->_Mysize - _Roff);
        char* _Old = a->_Myres < 8 ? null : *(char**)a->_Buf;
        char* _Ptr = _Num < 8 ? a->_Buf : (char*)@new((_Num + 1) * 2);
        memmove(_Ptr, c_str(_Right) + _Roff, _Num * 2);
        _Ptr[_Num] = '\0';
        if (_Num >= 8)
            *(char**)a->_Buf = _Ptr;
        if (_Old != null)
            delete(_Old);
        a->_Mysize = _Num;
        a->_Myres = _Num < 8 ? 7 : _Num;
        return a;
    }
}
