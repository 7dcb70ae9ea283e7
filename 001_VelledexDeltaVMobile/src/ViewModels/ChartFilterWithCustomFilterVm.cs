/*
 * Holds the display state of a chart filter that offers a custom period. IsUsingCustomPeriod
 * drives two visibility flags that are always opposite: the switch is shown for the standard
 * period and the custom period display otherwise. SetCustomPeriod and RemoveCustomPeriod update
 * that flag and both dates together.
 */
using System;
using ReactiveUI;

namespace Velledex.DeltaVMobile.ViewModels
{
public class ChartFilterWithCustomFilterVm : ReactiveUI.ReactiveObject
{
    private bool _shouldShowCustomFilterButton = true;
    private bool _isSwitchVisible = true;
    private bool _isUsingCustomPeriod;
    private bool _isCustomPeriodVisible;
    /// <summary>
    /// Both dates start at the DateTime default value rather than null; only RemoveCustomPeriod
    /// sets them to null.
    /// </summary>
    private DateTime? _customStartDateTime = default(DateTime);
    private DateTime? _customEndDateTime = default(DateTime);

    public bool ShouldShowCustomFilterButton
    {
        get => _shouldShowCustomFilterButton;
        set => this.RaiseAndSetIfChanged(ref _shouldShowCustomFilterButton, value);
    }

    public bool IsUsingCustomPeriod
    {
        get => _isUsingCustomPeriod;
        set
        {
            this.RaiseAndSetIfChanged(ref _isUsingCustomPeriod, value);
            // This runs on every set, even when the value does not change, so the visibility flags
            // are always brought back in line with the custom period state.
            SetShowSwitch(!_isUsingCustomPeriod);
        }
    }
    public bool IsSwitchVisible
    {
        get => _isSwitchVisible;
        set => this.RaiseAndSetIfChanged(ref _isSwitchVisible, value);
    }
    public bool IsCustomPeriodVisible
    {
        get => _isCustomPeriodVisible;
        set => this.RaiseAndSetIfChanged(ref _isCustomPeriodVisible, value);
    }

    public DateTime? CustomStartDateTime
    {
        get => _customStartDateTime;
        set => this.RaiseAndSetIfChanged(ref _customStartDateTime, value);
    }

    public DateTime? CustomEndDateTime
    {
        get => _customEndDateTime;
        set => this.RaiseAndSetIfChanged(ref _customEndDateTime, value);
    }

    /// <summary>
    /// Neither command is created here; both stay null until the owner assigns them.
    /// </summary>
    public IReactiveCommand ChartFilterCommand { get; set; }

    public IReactiveCommand ResetFilterCommand { get; set; }

    public void SetShowSwitch(bool value)
    {
        IsSwitchVisible = value;
        // The two visibility flags are always set to opposite values.
        IsCustomPeriodVisible = !value;
    }

    public void SetCustomPeriod(DateTime start, DateTime end)
    {
        // The flag is set first, so visibility switches before the dates change.
        IsUsingCustomPeriod = true;
        CustomStartDateTime = start;
        CustomEndDateTime = end;
    }

    public void RemoveCustomPeriod()
    {
        IsUsingCustomPeriod = false;
        CustomStartDateTime = null;
        CustomEndDateTime = null;
    }
}
}
