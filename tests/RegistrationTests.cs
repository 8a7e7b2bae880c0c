/*
 * Tests how the RegisterHelper instance handles a made-up code and the registration file kept
 * beside the test binaries. Licence types are set once in the static constructor before any test
 * runs. The file outlives each test, so every test first deletes or overwrites it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using iAnyGo.Helper;
using WebLogWrapper;
using Xunit;

namespace iAnyGo.Tests
{
    public class RegistrationTests
    {
        // The file RegisterHelper keeps the registration in.
        private static readonly string registrationFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "iAnyGo.DAT");

        static RegistrationTests()
        {
            // The licence types, once per process, as App does on start.
            RegisterHelper.GetInstance().InitRegistrationInfo("0", "1Year", 1, 1);
            RegisterHelper.GetInstance().InitRegistrationInfo("0", "Lifetime", 0, 1);
            RegisterHelper.GetInstance().InitRegistrationInfo("0", "Unlimited", 0, 0);
        }

        [Fact]
        public void MadeUpCodeIsRefusedAndNothingIsStored()
        {
            File.Delete(registrationFile);
            var states = new List<RegistrationState>();

            // Passing states.Add as the callback records every state reported during the attempt.
            int ret = RegisterHelper.GetInstance().Register("someone@example.com", "0A1B2C-3D4E5F-6A7B8C-9D0E1F-2A3B4C-5D", states.Add);

            Assert.Equal(-1, ret);
            // Exactly one state, Failed, is expected to be reported.
            Assert.Equal(RegistrationState.Failed, Assert.Single(states));
            Assert.False(File.Exists(registrationFile));
            Assert.False(RegisterHelper.GetInstance().IsRegistered());
        }

        [Fact]
        public void DamagedRegistrationFileReadsAsNoneAndIsRemoved()
        {
            // Arbitrary bytes stand for a damaged file that cannot be read as a registration.
            File.WriteAllBytes(registrationFile, new byte[] { 0x00, 0x01, 0x02, 0x7F, 0xFF, 0x10 });

            Assert.Equal(RegistrationState.None, RegisterHelper.GetInstance().GetLocalRegistrationState());
            // Reading the damaged file is expected to delete it.
            Assert.False(File.Exists(registrationFile));
            Assert.Equal(RegistrationState.None, RegisterHelper.GetInstance().CurrentState);
        }

        [Fact]
        public void NoStoredRegistrationReadsAsNone()
        {
            // File.Delete does not throw when the file is already absent.
            File.Delete(registrationFile);

            Assert.Equal(RegistrationState.None, RegisterHelper.GetInstance().GetLocalRegistrationState());
            Assert.False(RegisterHelper.GetInstance().IsRegistered());
        }
    }
}
