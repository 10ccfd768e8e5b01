/*
 * Checks that AuditJsonOptions.Default writes compact camelCase JSON without null properties. It
 * leaves markup and accented characters unescaped, writes enums as camelCase names and writes
 * dates as UTC with milliseconds. It also reads back its own output and numeric enum values.
 */
using System.Text.Json;
using Norrorix.DataAccess.Helper.Serialization;

namespace Norrorix.DataAccess.Tests;

public class AuditJsonOptionsTests
{
    public enum Shade { PaleBlue, DeepRed }

    public class Audit
    {
        public string Name { get; set; } = "";
        public string? Remark { get; set; }
        public Shade Shade { get; set; }
        public DateTime When { get; set; }
    }

    [Fact]
    public void WritesCompactCamelCaseWithoutNullsAndUtcMilliseconds()
    {
        // The UTC instant is shifted to local time on purpose: the expected Z value shows the
        // options turn a local DateTime back into UTC before writing.
        var local = new DateTime(2024, 3, 5, 10, 0, 0, 500, DateTimeKind.Utc).ToLocalTime();
        var json = JsonSerializer.Serialize(new Audit { Name = "<b>é</b>", Shade = Shade.DeepRed, When = local }, AuditJsonOptions.Default);

        Assert.Equal("{\"name\":\"<b>é</b>\",\"shade\":\"deepRed\",\"when\":\"2024-03-05T10:00:00.500Z\"}", json);
    }

    [Fact]
    public void ReadsItsOwnOutputAndNumericEnums()
    {
        var back = JsonSerializer.Deserialize<Audit>("{\"name\":\"a\",\"shade\":\"deepRed\",\"when\":\"2024-03-05T10:00:00.500Z\"}", AuditJsonOptions.Default)!;
        Assert.Equal(Shade.DeepRed, back.Shade);
        Assert.Equal(new DateTime(2024, 3, 5, 10, 0, 0, 500, DateTimeKind.Utc), back.When.ToUniversalTime());

        // A bare number is accepted as well: 1 maps to DeepRed, the second member.
        Assert.Equal(Shade.DeepRed, JsonSerializer.Deserialize<Audit>("{\"shade\":1}", AuditJsonOptions.Default)!.Shade);
    }
}
