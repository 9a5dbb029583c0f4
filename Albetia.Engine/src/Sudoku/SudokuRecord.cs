namespace Albetia.Engine.Sudoku;

using System.Globalization;
using System.Text;

/// <summary>
/// Saving a Sudoku game as a line of text and taking it back from one again. Format 1, so that a
/// later change to it can be told apart from this one. Only what the player asked for is recorded
/// because the puzzle a level and number make is dealt again the same way every time.
/// </summary>
public static class SudokuRecord
{
    /// <summary>The game as a line of text, ending without a line break.</summary>
    public static string Write(SudokuGame game)
    {
        ArgumentNullException.ThrowIfNull(game);

        StringBuilder text = new();
        // The layout is "1 level-id number" followed by moves such as "35=4", "11+2" or "99-". The
        // row comes first, then the column, both counted from one.
        text.Append('1').Append(' ').Append(game.Level.Id).Append(' ').Append(game.Number);

        // Only History is written, so moves that were undone and not redone are lost when the game
        // is saved.
        foreach (SudokuMove move in game.History)
        {
            (SudokuAction action, int square, int value) = move.Request;
            text.Append(' ')
                .Append((char)('1' + SudokuGrid.Row(square)))
                .Append((char)('1' + SudokuGrid.Column(square)))
                .Append(action switch
                {
                    SudokuAction.Place => '=' + ((char)('0' + value)).ToString(),
                    SudokuAction.Note => '+' + ((char)('0' + value)).ToString(),
                    _ => "-",
                });
        }

        return text.ToString();
    }

    /// <summary>
    /// The game a line of text holds, with every move in it replayed, or <c>null</c> when the line
    /// is not in this format or any move in it is refused.
    /// </summary>
    public static SudokuGame? Read(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        // Runs of spaces count as one separator. Tabs are not separators, so a field containing
        // one fails to parse.
        string[] fields = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);

        // A line with more than 20000 moves, an unknown level or a game number out of range is
        // refused.
        if (fields.Length < 3 || fields[0] != "1" || fields.Length - 3 > 20000
            || SudokuLevels.Find(fields[1]) is not { } level
            || !int.TryParse(fields[2], NumberStyles.None, CultureInfo.InvariantCulture, out int number)
            || number < 1 || number > 1000000)
        {
            return null;
        }

        SudokuGame game = SudokuGame.Deal(level, number);

        for (int at = 3; at < fields.Length; at++)
        {
            // Moves replay through TryPlay, so a line holding a move the game would refuse, such
            // as writing over a given, fails as a whole.
            if (!TryParse(fields[at], out SudokuRequest request) || game.TryPlay(request) is null)
            {
                return null;
            }
        }

        return game;
    }

    static bool TryParse(string field, out SudokuRequest request)
    {
        request = default;
        // Field characters 0 and 1 are the row and column, each 1 to 9, so the square is always 0
        // to 80.
        if (field.Length < 3 || field[0] is < '1' or > '9' || field[1] is < '1' or > '9')
        {
            return false;
        }

        int square = SudokuGrid.Square(field[0] - '1', field[1] - '1');
        switch (field[2])
        {
            case '-':
                // A clear is exactly three characters. Anything after the '-' rejects the field.
                if (field.Length == 3)
                {
                    request = new(SudokuAction.Clear, square, 0);
                    return true;
                }
                break;

            case '+':
            case '=':
                if (field.Length == 4 && field[3] is >= '1' and <= '9')
                {
                    request = new(field[2] == '=' ? SudokuAction.Place : SudokuAction.Note, square, field[3] - '0');
                    return true;
                }
                break;
        }

        return false;
    }
}
