/*
 * Serializes a mahjong game as a one-line text record and rebuilds a game from one. Write emits a
 * format marker, the layout ID and the deal number, then one token per history move. Read checks
 * those header fields, deals a fresh game from the same layout and number, and replays each token
 * through TryPlay, so the record holds moves rather than board state.
 */
using System.Text;

namespace Albetia.Engine.Mahjong;
/// <summary>Writes and reads mahjong records.</summary>
public static class MahjongRecord {
    /// <summary>Writes <paramref name="game"/> as <c>1 &lt;layout id&gt; &lt;number&gt;</c>
    /// followed by one <c>A-B</c> per move, or <c>S</c> for a shuffle.</summary>
    public static string Write(MahjongGame game) {
        ArgumentNullException.ThrowIfNull(game);
        var text = new StringBuilder();
        text.Append("1").Append(' ').Append(game.Layout.Id)
            .Append(' ').Append(game.Number.ToString(System.Globalization.CultureInfo.InvariantCulture));
        foreach (var move in game.History) {
            var request = move.Request;
            text.Append(' ');
            if (request.Action == MahjongAction.Shuffle) {
                text.Append('S');
            } else {
                text.Append(request.A.ToString(System.Globalization.CultureInfo.InvariantCulture))
                    .Append('-')
                    .Append(request.B.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }
        return text.ToString();
    }

    /// <summary>Reads a record; <see langword="null"/> if malformed or inconsistent.</summary>
    public static MahjongGame? Read(string? line) {
        if (string.IsNullOrWhiteSpace(line)) {
            return null;
        }
        var fields = line.Split([' '], StringSplitOptions.RemoveEmptyEntries);
        // Moves are the fields after the three header fields: "1 mahjong-turtle 5 3-7 S" has five
        // fields, so two moves; more than 20000 moves are rejected.
        if (fields.Length < 3 || fields[0] != "1" || fields.Length - 3 > 20000) {
            return null;
        }
        var layout = MahjongLayouts.Find(fields[1]);
        // NumberStyles.None rejects signs, spaces and separators, so "+5" or "1,000" fail.
        if (layout is null || !int.TryParse(fields[2], System.Globalization.NumberStyles.None,
                System.Globalization.CultureInfo.InvariantCulture, out var number)
            || number is < 1 or > 1_000_000) {
            return null;
        }
        var game = MahjongGame.Deal(layout, number);
        for (var i = 3; i < fields.Length; i++) {
            // Any move the replayed game refuses makes the whole record invalid, not just that
            // move.
            if (!TryParse(fields[i], out var request) || game.TryPlay(request) is null) {
                return null;
            }
        }
        return game;
    }

    static bool TryParse(string field, out MahjongRequest request) {
        request = default;
        if (field == "S") {
            request = MahjongRequest.Shuffle;
            return true;
        }
        // Only the first dash splits the field: "3-7" gives Remove 3 and 7, while "3-7-9" leaves
        // "7-9" for b, which fails to parse.
        var dash = field.IndexOf('-');
        if (dash < 0
            || !int.TryParse(field.AsSpan(0, dash), System.Globalization.NumberStyles.None,
                System.Globalization.CultureInfo.InvariantCulture, out var a)
            || !int.TryParse(field.AsSpan(dash + 1), System.Globalization.NumberStyles.None,
                System.Globalization.CultureInfo.InvariantCulture, out var b)) {
            return false;
        }
        request = new MahjongRequest(MahjongAction.Remove, a, b);
        return true;
    }
}
