/*
 * Unit tests that call BlendRecordStateHelper.Check directly, with no host or database. One
 * overload works out a detail line's Ratio and State from its plan and fact amounts and the
 * client's bands. The other sets a record's State and IsQualified from the states of its lines.
 */
using Xunit;
using Zalvotia.Ics.Blend.Clients;
using Zalvotia.Ics.Blend.Enums;
using Zalvotia.Ics.Blend.Records;

namespace Zalvotia.Ics.Blend.Tests;

public class BlendRecordStateHelperTests
{
    /// <summary>
    /// Ratio is (fact - plan) / fact × 100: 97 against 100 gives 3, and 110 gives -10. A fact of 0
    /// gives 0 and Wight. The Ratio1–3 values set on the detail decide the bands for the 粉料 row and
    /// for the row with valueC 0.
    /// </summary>
    [Theory]
    [InlineData("骨料", 2, 100, 100, 0, BlendRecordState.Wight)]
    [InlineData("骨料", 2, 97, 100, 3, BlendRecordState.Yellow)]
    [InlineData("骨料", 2, 95, 100, 5, BlendRecordState.Orange)]
    [InlineData("骨料", 2, 110, 100, -10, BlendRecordState.Red)]
    [InlineData("粉料", 2, 90, 100, 10, BlendRecordState.Yellow)]
    [InlineData("骨料", 0, 90, 100, 10, BlendRecordState.Yellow)]
    [InlineData("骨料", 2, 100, 0, 0, BlendRecordState.Wight)]
    public void Detail_state_follows_the_tolerance_bands(string materialType, double valueC, double planAmnt, double factAmnt,
        double ratio, BlendRecordState state)
    {
        var client = new BlendClient { ValueC = valueC, ValueZ = 4, ValueG = 6 };
        var detail = new BlendDetail { MaterialType = materialType, PlanAmnt = planAmnt, FactAmnt = factAmnt, Ratio1 = 5, Ratio2 = 20, Ratio3 = 30 };
        BlendRecordStateHelper.Check(client, detail);
        Assert.Equal((ratio, state), (detail.Ratio, detail.State));
    }

    /// <summary>
    /// The same record is checked twice. The empty list must reset the earlier Orange to Wight and
    /// mark the record as qualified again.
    /// </summary>
    [Fact]
    public void Record_takes_its_worst_line_and_none_is_passing()
    {
        var record = new BlendRecord();
        BlendRecordStateHelper.Check(record, [new BlendDetail { State = BlendRecordState.Orange }, new BlendDetail { State = BlendRecordState.Yellow }]);
        Assert.Equal((BlendRecordState.Orange, false), (record.State, record.IsQualified));
        BlendRecordStateHelper.Check(record, []);
        Assert.Equal((BlendRecordState.Wight, true), (record.State, record.IsQualified));
    }
}
