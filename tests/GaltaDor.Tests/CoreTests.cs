/*
 * Unit tests for core helpers that need no running phone: keyed hashing, reversible encryption,
 * decimal truncation, a view model's connectivity subscription, single-value validation, and
 * TinyIoC's lifetimes. IClock, Clock and Greeter give the container a small dependency chain to
 * resolve. TestPlatformServices is a DispatchProxy that PhoneFixture installs as Xamarin.Forms'
 * platform services after a phone stops. The connectivity test changes static Xamarin.Essentials
 * state and puts it back in a finally block, so later tests are not affected.
 */
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Helpers;
using JalteTo.Mobile.Core.Validations;
using System;
using System.Linq;
using System.Reflection;
using TinyIoC;
using Xamarin.Essentials;
using Xunit;

namespace GaltaDor.Tests
{
    public class CoreTests
    {
        #region Helpers

        public interface IClock { }
        public class Clock : IClock { }
        /// <summary>
        /// Greeter has two constructors, so the container must choose one; the container test
        /// expects the one taking IClock, filled from the IClock registration.
        /// </summary>
        public class Greeter
        {
            public Greeter(IClock clock) { Clock = clock; }
            public Greeter() { }
            public IClock Clock { get; }
        }

        /// <summary>
        /// The least of Xamarin.Forms' platform services that DependencyService needs: the assemblies
        /// to scan.
        /// </summary>
        public class TestPlatformServices : DispatchProxy
        {
            /// <summary>
            /// Every interface call on the proxy arrives here and is answered by method name. Only
            /// the three names listed get real answers.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                switch (targetMethod.Name)
                {
                    // DependencyService scans what this returns, so every assembly loaded in the
                    // test process is offered to it.
                    case "GetAssemblies": return AppDomain.CurrentDomain.GetAssemblies();
                    case "get_RuntimePlatform": return "Test";
                    // The action runs at once on the calling thread, so "main thread" work
                    // finishes before the call returns.
                    case "BeginInvokeOnMainThread": ((Action)args[0])(); return null;
                    // Value-type results get their zero default (false, 0, an empty struct);
                    // reference types get null.
                    default: return targetMethod.ReturnType.IsValueType ? Activator.CreateInstance(targetMethod.ReturnType) : null;
                }
            }
        }

        #endregion

        [Fact]
        public void HashIsKeyedAndDeterministic()
        {
            var hash = Encryption.GenerateHash("1234", "key-a");

            Assert.Equal(hash, Encryption.GenerateHash("1234", "key-a"));
            // Changing only the key, or only one digit of the input, must change the hash; the
            // same pair must always give the same one.
            Assert.NotEqual(hash, Encryption.GenerateHash("1234", "key-b"));
            Assert.NotEqual(hash, Encryption.GenerateHash("1235", "key-a"));
        }

        [Fact]
        public void EncryptionRoundTrips()
        {
            var guid = Guid.NewGuid().ToString();
            var encrypted = Encryption_V2.Encrypt(guid, "qr-key");

            // The plain GUID text must not appear inside the cipher text, and decrypting with the
            // same key must give it back exactly.
            Assert.DoesNotContain(guid, encrypted);
            Assert.Equal(guid, Encryption_V2.Decrypt(encrypted, "qr-key"));
        }

        [Fact]
        public void ToDecimalFloorCutsToTheGivenDecimalPlaces()
        {
            // The extra digits are cut off, not rounded: 1.239 with 2 places gives 1.23, not 1.24,
            // and with 0 places it gives 1.
            Assert.Equal(1.23m, Functions.ToDecimalFloor(1.239m, 2));
            Assert.Equal(1.2m, Functions.ToDecimalFloor(1.239m, 1));
            Assert.Equal(1m, Functions.ToDecimalFloor(1.239m, 0));
        }

        [Fact]
        public void ViewModelListensToConnectivityOnlyWhileItsViewIsShown()
        {
            // The event's private static backing field holds the multicast delegate, so reading it
            // by reflection shows who is subscribed.
            var connectivityChanged = typeof(Connectivity).GetField(nameof(Connectivity.ConnectivityChanged), BindingFlags.NonPublic | BindingFlags.Static);
            var viewModel = new ViewModelBase(null);
            // True only if some handler in the invocation list targets this view model. With no
            // subscribers the field is null, and the "== true" turns that null into false.
            bool Listens() => ((Delegate)connectivityChanged.GetValue(null))?.GetInvocationList().Any(x => x.Target == viewModel) == true;

            Assert.True(Listens());
            viewModel.OnViewDisappearing();
            Assert.False(Listens());

            try
            {
                // Set before OnViewAppearing, so the test can check that the view model reads the
                // current access when it subscribes again.
                Connectivity.NetworkAccess = NetworkAccess.None;
                viewModel.OnViewAppearing();
                Assert.True(Listens());
                Assert.Equal(NetworkAccess.None, viewModel.CurrentNetworkAccess);
            }
            finally
            {
                // Restores Internet and unsubscribes even when an assertion fails, so neither the
                // static setting nor the handler leaks into later tests.
                Connectivity.NetworkAccess = NetworkAccess.Internet;
                viewModel.OnViewDisappearing();
            }
        }

        [Fact]
        public void EmptyValueFailsWithItsMessage()
        {
            var userName = new ValidatableObject<string>();
            userName.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = "A username is required." });

            // An empty string breaks the rule. Validate returns false, IsValid follows it, and
            // Errors holds only that rule's message.
            userName.Value = "";
            Assert.False(userName.Validate());
            Assert.False(userName.IsValid);
            Assert.Equal(new[] { "A username is required." }, userName.Errors);

            userName.Value = "member@example.com";
            // A passing run clears the earlier errors as well as returning true.
            Assert.True(userName.Validate());
            Assert.Empty(userName.Errors);
        }

        [Fact]
        public void ContainerResolvesSingletonsDependenciesAndUnregisteredClasses()
        {
            var container = new TinyIoCContainer();
            container.Register<IClock, Clock>();
            // Registered by Type and marked as a singleton, so both the generic and the Type-based
            // Resolve must return this one instance.
            container.Register(typeof(Greeter)).AsSingleton();

            var greeter = container.Resolve<Greeter>();
            Assert.Same(greeter, container.Resolve(typeof(Greeter)));
            // The IClock handed to Greeter is the same instance a direct resolve returns, so that
            // registration is shared too.
            Assert.Same(container.Resolve<IClock>(), greeter.Clock);

            // Not registered: built on demand, a new one each time.
            Assert.NotSame(container.Resolve<Clock>(), container.Resolve<Clock>());
        }

        [Fact]
        public void UnregisterGivesANewInstance()
        {
            var container = new TinyIoCContainer();
            container.Register(typeof(Greeter)).AsSingleton();
            var first = container.Resolve<Greeter>();

            // Unregister reports whether anything was removed: true the first time, false once the
            // registration is gone.
            Assert.True(container.Unregister(typeof(Greeter)));
            Assert.False(container.Unregister(typeof(Greeter)));
            container.Register(typeof(Greeter)).AsSingleton();

            // Registering again creates a new singleton; the instance cached before unregistering
            // is not reused.
            Assert.NotSame(first, container.Resolve<Greeter>());
        }
    }
}
