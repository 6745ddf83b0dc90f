// Stand-in for the maker's MagicMoveLogic.Triggers library: the trigger that opens MagicMove,
// here fed by the tap sensor.
using System;
using System.Threading.Tasks;
using MagicTap;

namespace MagicMoveLogic.Triggers
{
    public interface IMagicMoveTrigger
    {
        event Action TapTriggered;

        event Action<bool> TapStatusChanged;

        Task<bool> SendData(byte[] data);

        Task<bool> SetTapSimulationMode(bool on);

        Task<bool> StartTap();

        Task StopTap();
    }

    public class MagicMoveTriggerHandler : IMagicMoveTrigger
    {
        private readonly ITapSensorTrigger _tapTrigger;

        public MagicMoveTriggerHandler(ITapSensorTrigger tapTrigger)
        {
            _tapTrigger = tapTrigger;
            _tapTrigger.Tapped += () => TapTriggered?.Invoke();
            _tapTrigger.StatusChanged += ok => TapStatusChanged?.Invoke(ok);
        }

        public event Action TapTriggered;

        public event Action<bool> TapStatusChanged;

        public Task<bool> SendData(byte[] data) => _tapTrigger.SendDataAsync(data);

        public Task<bool> SetTapSimulationMode(bool on) => _tapTrigger.SetSimulationModeAsync(on);

        public Task<bool> StartTap() => _tapTrigger.StartAsync();

        public Task StopTap() => _tapTrigger.StopAsync();
    }
}
