/*
 * Defines the two image formats callers can request and a 4-byte native string struct whose copy
 * and destroy steps are delegated to Module1 routines.
 */
using Microsoft.VisualC;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

public enum ImageType {
 BMP = 1,
 PNG = 0
};

[StructLayout(LayoutKind.Sequential, Size=4), NativeCppClass, DebugInfoInPDB, MiscellaneousBits(0x40)]
unsafe struct QString {
    [SpecialName]
    public static void CopyConstruct(QString* _this, QString* _param0)
    {
        Module1.ro(_this, _param0);
    }

    [SpecialName]
    public static void Destruct(QString* _this)
    {
        Module1.rp(_this);
    }
};
