/*
 * Exercises the validation view model base through a small subclass: a failed result is stored
 * under its key with message and help, raises notifications and shows a tooltip, and a passing
 * result clears it.
 */
using Avalonia.Headless.XUnit;
using ConfigurationEditor.Application.Services;
using ConfigurationEditor.Infrastructure.Adapters.ViewModels.Base;
using ConfigurationEditor.Infrastructure.Details.UserControls;
using EditorModule.MessageSystem;

namespace ConfigurationEditor.Tests;

public class ValidationViewModelTests
{
    /// <summary>
    /// Wraps the base helpers for one key, "PortInput".
    /// </summary>
    private sealed class PortViewModel() : ValidationViewModel(null!, null!)
    {
        public object? PortErrorTooltip => GetSimpleErrorTooltip("PortInput");

        public void Validate(ParameterValidationResult result) => ProcessValidationResult(result, "PortInput");
    }

    [AvaloniaFact]
    public void AFailedCheckShowsItsMessageAndHelpInTheTooltipUntilACheckPasses()
    {
        var vm = new PortViewModel();
        var raised = new List<string?>();
        vm.PropertyChanged += (_, e) => raised.Add(e.PropertyName);
        vm.ErrorsChanged += (_, e) => raised.Add("ErrorsChanged:" + e.PropertyName);

        vm.Validate(new ParameterValidationResult(false, "Неверный порт", "От 1 до 65535"));

        Assert.True(vm.HasErrors);
        // Errors hold the message then the help; the tooltip shows them as title and body.
        Assert.Equal(["Неверный порт", "От 1 до 65535"], vm.GetErrors("PortInput").Cast<string>());
        var tip = Assert.IsType<ErrorToolTip>(vm.PortErrorTooltip);
        Assert.Equal(("Неверный порт", "От 1 до 65535"), (tip.Title, tip.ErrorMessage));
        // Change is announced for the tooltip property, for the key through ErrorsChanged, and for
        // HasErrors.
        Assert.Contains("PortErrorTooltip", raised);
        Assert.Contains("ErrorsChanged:PortInput", raised);
        Assert.Contains("HasErrors", raised);

        vm.Validate(new ParameterValidationResult(true));

        Assert.False(vm.HasErrors);
        Assert.Null(vm.PortErrorTooltip);
    }

    [AvaloniaFact]
    public void AFailureWithoutMessageRecordsNothing()
    {
        var vm = new PortViewModel();

        // A failure without a message leaves the key empty, so HasErrors stays false.
        vm.Validate(new ParameterValidationResult(false));

        Assert.False(vm.HasErrors);
        Assert.Empty(vm.GetErrors("PortInput").Cast<string>());
    }
}
