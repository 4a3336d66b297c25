/*
 * Drives the module through its message endpoint the way the bus does. Each command or query is
 * dispatched, and its answer is read back from the result channel in the message header. One test
 * walks a project through add, open, save, rollback, remove and reset, checking each typed result
 * and probing devices with a tag-map query. The other checks that failing commands leave their
 * channel uncompleted while their exceptions reach the host's error recorder.
 */
using ConfigurationEditor.Messages.CommandResults;
using ConfigurationEditor.Messages.Commands;
using ConfigurationEditor.Messages.Queries;
using MessageBus;

namespace ConfigurationEditor.Tests;

public class BusCommandTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so this host's recorded errors and bus messages
    /// belong to one test only.
    /// </summary>
    private readonly Host _host = new();

    /// <summary>
    /// The dispatch is awaited first, and the result is read only if the channel has already
    /// completed. A command that never answered gives null instead of blocking the test.
    /// </summary>
    private async Task<object?> Send(BusMessage command)
    {
        await _host.Module.MessageEndPoint.Dispatch(command);
        var result = command.Header.ResultChannel.Result;
        return result.IsCompleted ? await result : null;
    }

    /// <summary>
    /// Null when the query gets no answer or an answer of another type, so a device the project no
    /// longer holds reads as null instead of throwing.
    /// </summary>
    private async Task<string?> TagMap(Guid id)
        => (await Send(new GetTagMapQuery { CorrelationId = id }) as GetTagMapResponse)?.TagMap.Content;

    [Fact]
    public async Task EachCommandAnswersOnItsResultChannelAndChangesTheProject()
    {
        var newId = Guid.NewGuid();
        var added = Assert.IsType<AddNewDeviceResult>(await Send(new AddNewDeviceCommand { CorrelationId = newId, DeviceName = "Новое" }));
        Assert.Equal((newId, "Новое"), (added.CorrelationId, added.DeviceName));
        // A new device starts with an empty tag map, unlike the one opened below from a catalogue
        // file.
        Assert.Equal(string.Empty, await TagMap(newId));

        var fileId = Guid.NewGuid();
        var opened = Assert.IsType<OpenDeviceFromFileResult>(await Send(new OpenDeviceFromFileCommand
        {
            CorrelationId = fileId,
            FilePath = Host.CatalogueFile("Модули ввода-вывода", "Модуль ввода МВ-2", "2.0")
        }));
        Assert.Equal((fileId, "Модуль ввода МВ-2", "Модуль ввода МВ-2"), (opened.CorrelationId, opened.DeviceName, opened.FactoryName));
        Assert.StartsWith("210;2;Тип входа 1", await TagMap(fileId));

        var saved = Assert.IsType<SaveDeviceResult>(await Send(new SaveDeviceCommand { CorrelationId = fileId }));
        Assert.Equal((fileId, false), (saved.CorrelationId, saved.IsFailure));
        Assert.False(Assert.IsType<RollbackChangesResult>(await Send(new RollbackChangesCommand { CorrelationId = fileId })).IsFailure);

        var removed = Assert.IsType<RemoveDeviceResult>(await Send(new RemoveDeviceCommand { CorrelationId = fileId }));
        Assert.Equal(fileId, removed.CorrelationId);
        Assert.Null(await TagMap(fileId));

        // Reset carries no correlation id and also drops the first device. The bus recorder
        // staying empty shows that none of these commands sent anything to the host bus.
        Assert.False(Assert.IsType<ResetResult>(await Send(new ResetCommand())).IsFailure);
        Assert.Null(await TagMap(newId));
        Assert.Empty(_host.Bus.Items);
    }

    [Fact]
    public async Task AFailedCommandSendsNoResultAndReportsTheError()
    {
        // A file that does not exist and a save for an unknown id both fail, so neither channel
        // completes and Send returns null for each.
        Assert.Null(await Send(new OpenDeviceFromFileCommand { CorrelationId = Guid.NewGuid(), FilePath = "missing.prg" }));
        Assert.Null(await Send(new SaveDeviceCommand { CorrelationId = Guid.NewGuid() }));

        // Each failure is reported once and in order, with the missing file first.
        Assert.Equal(2, _host.Errors.Items.Count);
        Assert.IsType<FileNotFoundException>(_host.Errors.Items[0]);
    }
}
