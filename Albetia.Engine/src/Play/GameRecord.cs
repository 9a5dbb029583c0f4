using System.Globalization;
using System.Text;

using Albetia.Engine.Variants;

namespace Albetia.Engine.Play;

/// <summary>
/// A game written down as one line of text so it can be passed on or played out again.
/// </summary>
/// <remarks>
/// A game is its variant, its deal number and the moves made, so one is one line:
/// <c>1 {variant} {deal} {from}-{to} {from}-{to} {from}-{to}*{cards}</c>. <c>1</c> is the
/// format's version, kept in the record so a later change can still open an old one.
/// </remarks>
public static class GameRecord
{
    public static string Write(Game game)
    {
        ArgumentNullException.ThrowIfNull(game);
        StringBuilder written = new();
        // The version comes first so a reader can reject a line in a format it does not know
        // before looking further.
        written.Append("1")
            .Append(' ').Append(game.Variant.Id)
            .Append(' ').Append(game.DealNumber.ToString(CultureInfo.InvariantCulture));
        foreach (Move move in game.History)
        {
            MoveRequest request = move.Request;
            written.Append(' ').Append(request.From).Append('-').Append(request.To);
            // A count of one is left out, so "T3-F1" means one card and "T3-T5*4" means four.
            if (request.Count != 1)
            {
                written.Append('*').Append(request.Count.ToString(CultureInfo.InvariantCulture));
            }
        }

        return written.ToString();
    }

    /// <returns>The game the line describes, or null if it is not one of those.</returns>
    /// <remarks>
    /// Every move is played out rather than trusted, so a game is only ever the position its
    /// own moves lead to. A line with more than 20000 moves, or with a move that cannot be
    /// played, is refused rather than left half made.
    /// </remarks>
    public static Game? Read(string line)
    {
        if (string.IsNullOrWhiteSpace(line))
        {
            return null;
        }

        // Empty entries are dropped, so runs of spaces between fields are harmless.
        string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Three fields are the header; everything after is a move, so parts.Length - 3 is the move
        // count checked against the limit.
        if (parts.Length < 3 || parts[0] != "1" || parts.Length - 3 > 20000)
        {
            return null;
        }

        Variant? variant = VariantCatalog.Find(parts[1]);
        if (variant is null ||
            !int.TryParse(parts[2], NumberStyles.None, CultureInfo.InvariantCulture, out int dealNumber) ||
            dealNumber is < 1 or > 1_000_000)
        {
            return null;
        }

        Game game = Game.Deal(variant, dealNumber);
        for (int part = 3; part < parts.Length; part++)
        {
            if (!TryParseMove(parts[part], out MoveRequest request) ||
                !game.State.Has(request.From) || (request != MoveRequest.ClickStock && !game.State.Has(request.To)) ||
                game.TryMove(request) is null)
            {
                return null;
            }
        }

        return game;
    }

    private static bool TryParseMove(string text, out MoveRequest request)
    {
        request = default;
        int count = 1;
        int star = text.IndexOf('*');
        if (star >= 0)
        {
            // The count after '*' must be plain digits and at least one; "T1-T2*0" is refused.
            if (!int.TryParse(text.AsSpan(star + 1), NumberStyles.None, CultureInfo.InvariantCulture, out count) ||
                count < 1)
            {
                return false;
            }

            // The count is cut off before the dash is looked for, so the target pile is parsed
            // without it.
            text = text[..star];
        }

        int dash = text.IndexOf('-');
        if (dash < 0 ||
            !TryParsePile(text[..dash], out PileId from) ||
            !TryParsePile(text[(dash + 1)..], out PileId to))
        {
            return false;
        }

        request = new MoveRequest(from, to, count);
        return true;
    }

    /// <remarks>
    /// <c>S</c> is the stock and <c>W</c> the waste. What follows an F, T or C is the
    /// foundation, tableau or cell index plus one.
    /// </remarks>
    private static bool TryParsePile(string text, out PileId id)
    {
        id = default;
        if (text == "S")
        {
            id = PileId.Stock;
            return true;
        }

        if (text == "W")
        {
            id = PileId.Waste;
            return true;
        }

        // At least one letter and one digit are needed; numbers start at one, so "T0" is refused.
        if (text.Length < 2 || !int.TryParse(text.AsSpan(1), NumberStyles.None,
                CultureInfo.InvariantCulture, out int number) || number < 1)
        {
            return false;
        }

        PileId? parsed = text[0] switch
        {
            'F' => PileId.Foundation(number - 1),
            'T' => PileId.Tableau(number - 1),
            'C' => PileId.Cell(number - 1),
            _ => null,
        };
        if (parsed is not { } value)
        {
            return false;
        }

        id = value;
        return true;
    }
}
