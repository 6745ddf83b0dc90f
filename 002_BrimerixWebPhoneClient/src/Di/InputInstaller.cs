/*
 * Registers input capture, hooking, cursor and HID components in Windsor, together with shared
 * state objects. Most use Windsor's default singleton lifestyle, so every dependent of a type
 * shares one instance. The hook installer, HID device client and key-value store are transient and
 * are created anew on each resolution. Several interfaces are mapped to implementations so
 * consumers depend only on abstractions.
 */
using Castle.Windsor;
using Castle.MicroKernel.Registration;
using Brimerix.InputWrapper;
using Brimerix.Swig.audio;
using Brimerix.Swig.bluetooth;
using Brimerix.Input;
using Brimerix.Win32.Hooks;
using Brimerix.WebPhoneClient.Input;
using Brimerix.Swig.input;
using Brimerix.Swig.common;
using Castle.MicroKernel;
using Castle.MicroKernel.Handlers;
using Castle.MicroKernel.SubSystems.Configuration;

namespace Brimerix.WebPhoneClient.Di
{
    public class InputInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            container.Register(Component.For<HidIpcHandler>());
            container.Register(Component.For<HidIpcHandlerBindings>());

            // Replicate state machines from driver side
            container.Register(Component.For<AudioDevicesState>());
            container.Register(Component.For<BluetoothPeerManager>());

            // Register input
            container.Register(Component.For<IHookInstaller>().ImplementedBy<HookInstaller>().LifestyleTransient());
            container.Register(Component.For<IMouseHook>().ImplementedBy<MouseHook>());
            container.Register(Component.For<IKeyboardHook>().ImplementedBy<KeyboardHook>());
            container.Register(Component.For<ICursorHandler>().ImplementedBy<CursorHandler>());
            container.Register(Component.For<IInputCapturer>().ImplementedBy<InputCapturer>());
            container.Register(Component.For<IInputSender>().ImplementedBy<InputSender>());
            container.Register(Component.For<CursorAdjuster>());
            container.Register(Component.For<InputCapturerProxy>());
            container.Register(Component.For<InputSenderProxy>());
            container.Register(Component.For<InputFocusAnalyzer>());
            container.Register(Component.For<MouseMoveModifier>());
            container.Register(Component.For<CursorAnalyzerProxy>());
            container.Register(Component.For<RemoteCursorPositionAnalyzer>());
            container.Register(Component.For<CursorAutoExiter>());
            container.Register(Component.For<RemoteCursorPlane>());
            container.Register(Component.For<IMouseTransitioner>().ImplementedBy<MouseTransitioner>());
            container.Register(Component.For<IRemoteDeviceEntities>().ImplementedBy<RemoteDeviceEntities>());
            // One CapturingWindow component serves both interfaces, so resolving ICapturingWindow
            // and INeighboringScreen yields the same singleton object.
            container.Register(Component.For<ICapturingWindow, INeighboringScreen>().
                ImplementedBy<CapturingWindow>());

            // Transient, so code resolving these through the container should release them
            // afterwards, for example through IClassFactory.Release, since Windsor may keep
            // tracking them.
            container.Register(Component.For<HIDDeviceClient>().LifestyleTransient());
            container.Register(Component.For<KVStore>().LifestyleTransient());
            container.Register(Component.For<ScanCodeConverter>());

           }
    }
}
