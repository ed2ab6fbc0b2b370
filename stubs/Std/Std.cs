// Stand-in for the parts of the C++ standard library (wide string and vector of wchar_t, their
// allocators and iterators) that Module1 calls: the type shapes and the helpers, members only as
// Module1 touches them.
using System;

namespace std
{
    internal struct hy { }
    internal struct hw { }
    internal struct _Scalar_ptr_iterator_tag { }
    internal struct _Nonscalar_ptr_iterator_tag { }
    internal struct random_access_iterator_tag { }

    /// <summary>Iterator of a wide string; the element pointer comes first.</summary>
    internal unsafe struct li { internal char* _Ptr; }

    internal unsafe struct lq { internal char* _Ptr; }

    /// <summary>Vector of wchar_t.</summary>
    internal unsafe struct ni
    {
        internal char* _Myfirst;
        internal char* _Mylast;
        internal char* _Myend;
        internal hy _Alval;
    }

    /// <summary>Wide string: up to 7 chars stay in the buffer, longer ones take a heap block.</summary>
    internal unsafe struct cy
    {
        internal fixed char _Buf[8];
        internal uint _Mysize;
        internal uint _Myres;
        internal hw _Alval;
    }
}

internal unsafe partial class Module1
{
    internal const uint akk = uint.MaxValue;

    internal static uint bdt(std.hy* a) => uint.MaxValue / 2;

    internal static uint bsg(std.ni* a) => (uint)(a->_Myend - a->_Myfirst);

    internal static std._Scalar_ptr_iterator_tag brw(char* a, char* b) => default;

    internal static void bjj(std.li* left, std.li* _Right)
    {
    }

    internal static std.li* biy(std.li* a)
    {
        ++a->_Ptr;
        return a;
    }

    internal static void btx(std.hy* _Alval, char* _Pdest, char* _Src) => *_Pdest = *_Src;

    internal static void bty(char* _Left, char* _Right)
    {
        char _Tmp = *_Left;
        *_Left = *_Right;
        *_Right = _Tmp;
    }

    internal static void ben(char* _Ptr)
    {
    }

    internal static char* bsu(std.lq _First, std.lq _Last, char* _Ptr, std.hy* _Al)
    {
        for (; _First._Ptr != _Last._Ptr; ++_First._Ptr, ++_Ptr)
            btx(_Al, _Ptr, _First._Ptr);
        return _Ptr;
    }

    internal static void bcu(std.hw* _Dest, std.hw* _Src) => *_Dest = *_Src;

    internal static char* cyData(std.cy* a) => a->_Myres < 8 ? a->_Buf : *(char**)a->_Buf;

    internal static std.cy* bif(std.cy* a, std.cy* _Right) => bif(a, _Right, 0u, akk);

    internal static std.cy* bif(std.cy* a, std.cy* _Right, uint _Roff, uint _Count)
    {
        if (_Right->_Mysize < _Roff)
            throw new ArgumentOutOfRangeException(nameof(_Roff));
        uint _Num = Math.Min(_Count, _Right->_Mysize - _Roff);
        char* _Old = a->_Myres < 8 ? null : *(char**)a->_Buf;
        char* _Ptr = _Num < 8 ? a->_Buf : (char*)cjv((_Num + 1) * 2);
        memmove(_Ptr, cyData(_Right) + _Roff, _Num * 2);
        _Ptr[_Num] = '\0';
        if (_Num >= 8)
            *(char**)a->_Buf = _Ptr;
        if (_Old != null)
            cig(_Old);
        a->_Mysize = _Num;
        a->_Myres = _Num < 8 ? 7 : _Num;
        return a;
    }
}
