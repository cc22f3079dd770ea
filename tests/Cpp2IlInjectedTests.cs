/*
 * Checks that the wrapper attributes and the exception keep their values in native memory, reached
 * through IL2CPP lookups.
 */
using System;
using Marshal = System.Runtime.InteropServices.Marshal;
using Cpp2IlInjected;
using Il2CppInterop.Runtime;
using Xunit;

public class Cpp2IlInjectedTests
{
    [Fact]
    public void TokenAttributeKeepsItsTokenInTheNativeObject()
    {
        // Wrapping first.Pointer in a new attribute reads the same token, so the value lives in
        // the native object, not in the managed wrapper. A fresh attribute reads null.
        var first = new TokenAttribute { Token = "0x06000001" };
        Assert.Equal("0x06000001", first.Token);
        Assert.Null(new TokenAttribute().Token);
        Assert.Equal("0x06000001", new TokenAttribute(first.Pointer).Token);
    }

    [Fact]
    public void FieldOffsetAttributeKeepsItsOffsetInTheNativeObject()
    {
        var first = new FieldOffsetAttribute { Offset = "0x10" };
        Assert.Equal("0x10", first.Offset);
        Assert.Null(new FieldOffsetAttribute().Offset);
        Assert.Equal("0x10", new FieldOffsetAttribute(first.Pointer).Offset);
    }

    [Fact]
    public void MetadataOffsetAttributeKeepsItsOffsetInTheNativeObject()
    {
        var first = new MetadataOffsetAttribute { Offset = "0x2A0" };
        Assert.Equal("0x2A0", first.Offset);
        Assert.Null(new MetadataOffsetAttribute().Offset);
        Assert.Equal("0x2A0", new MetadataOffsetAttribute(first.Pointer).Offset);
    }

    [Fact]
    public void AnalysisFailedExceptionLeavesItsMessageInTheNativeExceptionField()
    {
        var e = new AnalysisFailedException("bad IL");
        // The test finds the message the way a native caller would: it looks up the class, then
        // the "_message" field and its offset, and reads the string pointer stored at that offset.
        IntPtr klass = IL2CPP.GetIl2CppClass("mscorlib.dll", "System", "Exception");
        uint offset = IL2CPP.il2cpp_field_get_offset(IL2CPP.GetIl2CppField(klass, "_message"));
        Assert.Equal("bad IL", IL2CPP.Il2CppStringToManaged(Marshal.ReadIntPtr(e.Pointer, (int)offset)));
    }
}
