/*
 * Checks several shared utilities. DelegateCommand's execute check is tested, along with
 * StringUtil's number parsing and zero-terminated UTF-8 buffers. ActivatorWrap is tested creating
 * types by name: it knows types of already loaded assemblies, picks a constructor that fits the
 * arguments, and adds types from a file given to LoadAssembly. LogHelper is checked by writing an
 * info line and polling the log file for up to 5 s until the line appears.
 */
using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Threading;
using Apps.Log;
using Dorderix.Util;
using Mvvm.Commands;
using Xunit;

namespace GateWay.Tests
{
    public class DelegateCommandTests
    {
        [Fact]
        public void CanExecuteFollowsTheCheck()
        {
            bool allowed = false;
            string received = null;
            DelegateCommand command = new DelegateCommand(() => { }, () => allowed);
            DelegateCommand<string> typed = new DelegateCommand<string>(p => received = p, p => p == "go");

            Assert.False(command.CanExecute(null));
            allowed = true;
            Assert.True(command.CanExecute(null));
            // A command built without a check reports that it can execute.
            Assert.True(new DelegateCommand(() => { }).CanExecute(null));
            Assert.True(typed.CanExecute("go"));
            Assert.False(typed.CanExecute("stop"));
            typed.Execute("go");
            Assert.Equal("go", received);
        }
    }

    public class StringUtilTests
    {
        [Fact]
        public void ParsesDecimalAndHexText()
        {
            Assert.Equal(26, StringUtil.ParseInt(" 26 "));
            Assert.Equal(26, StringUtil.ParseInt("0x1A"));
            // Hex text is read as 32 bits, so 0xFFFFFFFF is -1 as an int and 4294967295 as a uint.
            Assert.Equal(-1, StringUtil.ParseInt("0xFFFFFFFF"));
            Assert.Equal(4294967295u, StringUtil.ParseUInt("0xFFFFFFFF"));
            Assert.Equal((byte)255, StringUtil.ParseByte("255"));
            // ParseByte accepts 255 and throws OverflowException at 256.
            Assert.Throws<OverflowException>(() => StringUtil.ParseByte("256"));
            // Only whole numbers are accepted, so 1.5 is a format error.
            Assert.Throws<FormatException>(() => StringUtil.ParseUInt("1.5"));
        }

        [Fact]
        public void ConvertsZeroTerminatedUtf8Buffers()
        {
            byte[] buffer = new byte[8];
            Encoding.UTF8.GetBytes("ab").CopyTo(buffer, 0);
            // Byte 2 is already 0, so the x at byte 3 lies after the terminator and is not read.
            buffer[3] = (byte)'x';

            Assert.Equal("ab", StringUtil.UTF8GetString(buffer));
            // Each of the two characters takes 3 bytes in UTF-8, giving a ByteCount of 6 and a
            // padded length of 7 with the added zero.
            Assert.Equal("参数", StringUtil.UTF8GetString(StringUtil.UTF8GetBytesPadZero("参数")));
            Assert.Equal(7, StringUtil.UTF8GetBytesPadZero("参数").Length);
            Assert.Equal(6, StringUtil.ByteCount("参数"));
            byte[] fixedBytes = StringUtil.UTF8GetFixLenBytes("abcdef", 4);
            // A fixed length of 4 keeps 3 text bytes followed by a 0.
            Assert.Equal(new byte[] { (byte)'a', (byte)'b', (byte)'c', 0 }, fixedBytes);
        }
    }

    /// <summary>An operation class as XML setters name it: created with the setter's target name.</summary>
    public class NamedOperation
    {
        public string TargetName;

        public NamedOperation(string targetName)
        {
            TargetName = targetName;
        }
    }

    public class ActivatorWrapTests
    {
        [Fact]
        public void CreatesALoadedTypeByFullNameAndRefusesAnUnknownName()
        {
            string name = typeof(NamedOperation).FullName;

            // The type table already lists this test class by its full name.
            Assert.True(ActivatorWrap.TypeTable.Contains(name));
            // The object array supplies the constructor arguments.
            var operation = (NamedOperation)ActivatorWrap.CreateInstance(name, new object[] { "Exposure" });
            Assert.Equal("Exposure", operation.TargetName);
            Assert.False(ActivatorWrap.TypeTable.Contains("GateWay.Tests.NoSuchOperation"));
            // An unknown name throws, and the test leaves the exception type open.
            Assert.ThrowsAny<Exception>(() => ActivatorWrap.CreateInstance("GateWay.Tests.NoSuchOperation"));
        }

        [Fact]
        public void CreatesATypeWithTheConstructorItsArgumentsFit()
        {
            // As a tool creates the module class it found in its library, passing the module's parameter.
            var operation = (NamedOperation)ActivatorWrap.CreateInstance(typeof(NamedOperation), "Exposure");
            Assert.Equal("Exposure", operation.TargetName);
        }

        [Fact]
        public void LoadAssemblyMakesTheTypesOfAFileCreatableByName()
        {
            // A library file no one has loaded yet, as a tool's myLibs\<name>.dll.
            string name = "Plugin" + Guid.NewGuid().ToString("N");
            // A unique name means no earlier run has loaded this file.
            string path = Path.Combine(Path.GetTempPath(), name + ".dll");
            // PersistedAssemblyBuilder builds an assembly that can be saved to disk, with the core
            // library as its reference.
            PersistedAssemblyBuilder builder = new PersistedAssemblyBuilder(new AssemblyName(name), typeof(object).Assembly);
            // One public type named <name>.Operation with a public parameterless constructor.
            TypeBuilder type = builder.DefineDynamicModule(name).DefineType(name + ".Operation", TypeAttributes.Public);
            type.DefineDefaultConstructor(MethodAttributes.Public);
            type.CreateType();
            builder.Save(path);

            // The type cannot be found by name until the file is loaded.
            Assert.False(ActivatorWrap.TypeTable.Contains(name + ".Operation"));
            ActivatorWrap.LoadAssembly(path, true);
            Assert.Equal(name + ".Operation", ActivatorWrap.CreateInstance(name + ".Operation").GetType().FullName);
        }
    }

    public class LogHelperTests
    {
        [Fact]
        public void InfoIsWrittenToTheLoggersFile()
        {
            string marker = "gateway log test " + Guid.NewGuid();
            // The GUID makes this run's line unique among earlier ones in the same log.
            LogHelper.Info(marker);

            string path = LogHelper.GetLogPath("DefaultUI");
            Assert.NotNull(path);
            string text = "";
            // Tries up to 50 times at 100 ms, about 5 s, and opens with FileShare.ReadWrite so the
            // read works while the logger keeps the file open for writing.
            for (int i = 0; i < 50 && !text.Contains(marker); i++)
            {
                Thread.Sleep(100);
                if (File.Exists(path))
                    using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                        text = reader.ReadToEnd();
            }
            // The line carries a process id and the calling class and method before the message.
            Assert.Contains("INFO ProcessID-", text);
            Assert.Contains("LogHelperTests::InfoIsWrittenToTheLoggersFile] " + marker, text);
        }
    }
}
