/*
 * Turns the text level descriptions in Source into the game's binary .lvl files, and writes the
 * file that lists the level order. Write splits Source at each "=== " header and hands each part
 * to WriteLevel. It compares the resulting lengths with Sizes, so every file is written before a
 * single InvalidDataException lists all mismatches. WriteLevel reads the header and camera line,
 * then the map up to the first blank line, then the tag lines after it. It turns map cells and
 * tags into Obj records placed around the map's middle cell, and streams them out with
 * BinaryWriter. Kinds and Cells are fixed lookup tables, and Obj records carry the data from
 * parsing to writing.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ContentGen
{
    /// <summary>
    /// Writes Content/levels: level80.lvl (the level order, one integer a line) and every level
    /// in the binary layout of Level.SaveLevel, from the readable descriptions in Source below.
    /// </summary>
    static class Levels
    {
        // Object name -> kind and the scale the editor's preset gives it (Game1.LoadContent).
        static readonly Dictionary<string, (int kind, float x, float y, float z)> Kinds = new()
        {
            ["solid"] = (0, .8f, .65f, 1f), ["goldblock"] = (22, .85f, .65f, 1f), ["rock"] = (24, .8f, .65f, 1f),
            ["plat"] = (14, .8f, .65f, .5f), ["lift"] = (17, .7f, .65f, .5f),
            ["ladder"] = (3, .8f, .7f, .8f), ["fladder"] = (16, .8f, .7f, .8f),
            ["gripL"] = (25, 1f, .6f, .2f), ["gripR"] = (26, 1f, .6f, .2f),
            ["gold"] = (4, .4f, .4f, .2f), ["rune"] = (15, .4f, .4f, .2f), ["pick"] = (5, .5f, .5f, .2f),
            ["rope"] = (7, .85f, .5f, .2f), ["mine"] = (27, .6f, .6f, .6f), ["dyn"] = (23, .8f, .55f, 1f),
            ["spikeU"] = (9, .8f, .65f, 1f), ["spikeD"] = (10, .8f, .65f, 1f),
            ["spikeL"] = (11, .8f, .65f, 1f), ["spikeR"] = (12, .8f, .65f, 1f),
            ["wp"] = (6, .2f, .2f, .2f), ["sign"] = (18, .7f, .65f, .2f),
            ["skull"] = (20, .9f, 1f, 1f), ["skullgen"] = (20, .45f, .45f, 1f),
            ["fire"] = (19, .85f, 1.1f, 1f), ["firegen"] = (19, .49f, .54f, .99f),
            ["mega"] = (28, .85f, 1.1f, 1f), ["megagen"] = (28, .49f, .54f, .99f),
            ["skel"] = (31, 1.2f, 1f, .5f), ["npc"] = (29, .45f, .5f, .5f), ["master"] = (30, .45f, .5f, .5f),
            ["leaf1"] = (42, .6f, .6f, 1.1f), ["leaf2"] = (43, .6f, .6f, 1.1f), ["leaf3"] = (44, .6f, .6f, 1.1f),
            ["cold1"] = (45, .6f, .6f, 1.1f), ["cold2"] = (46, .6f, .6f, 1.1f), ["cold3"] = (48, .6f, .6f, 1.1f),
            ["skulls"] = (49, .6f, .6f, 1.1f),
        };

        // Map cells, one character per 2-unit cell. Any other letter is a tag explained below the map.
        static readonly Dictionary<char, string> Cells = new()
        {
            ['#'] = "solid", ['F'] = "solid 10", ['G'] = "goldblock", ['R'] = "rock", ['H'] = "ladder",
            ['L'] = "fladder", ['$'] = "gold", ['*'] = "rune", ['k'] = "pick", ['d'] = "dyn", ['m'] = "mine",
            ['-'] = "rope", ['<'] = "gripL", ['>'] = "gripR", ['^'] = "spikeU", ['v'] = "spikeD",
            ['{'] = "spikeL", ['}'] = "spikeR", ['@'] = "gold 255",
            ['1'] = "solid+leaf1", ['2'] = "solid+leaf2", ['3'] = "solid+leaf3", ['4'] = "solid+cold1",
            ['5'] = "solid+cold2", ['6'] = "solid+cold3", ['7'] = "solid+skulls",
        };

        /*
         Each level: "=== <file> <name>", a line "cam <distance> h <0|1> v <0|1>", the map
         (row 0 on top; the middle cell is the origin, which is also the axis the world turns about
         on h/v levels; '.' is empty, 'P' the hero start, which also holds the level name sign,
         id 255), a blank line, then one line per tag letter (a tag line also overrides a cell
         character): "<letter> <object> [+ <object>]..." where an object is a name from Kinds with
         an optional id, or for signs/NPCs the text to the end of the line: "talk <text>" is a sign
         with id 254 (a dialog), "sign <text>" a hint sign (id 0), "npc <text>" / "master <text>".
         In texts "\n" is a new line and ';' starts a new dialog page. Ids: platforms, lifts and
         enemies follow the waypoints ("wp <id>") of their id, in the order of these lines; an
         enemy needs an id to shoot; a generator ("...gen") spawns at its waypoints; dynamite with
         an id comes back after pickup; '@' is ghost gold (id 255) that only the phantom picks up.
         Sizes below are the file sizes Game1.LoadLicenseKey insists on; they are met through the
         texts, so reword a text when a level changes.
        */
        const string Source = """
=== level0 Main Menu
cam 40 h 0 v 0
.........................
.........................
...................$.....
..............H####......
..............H..........
..............H..........
..........P...H.....$....
........##1#####3###2##..

=== level1 First Steps
cam 44 h 0 v 0
.........................
...........H..$....$.....
...........H###..####....
...........H.............
...........H.............
..------...H.....$H......
....$.$..##1######H......
$.................H......
###...............H......
............$.....H......
............#.....H......
PTA.$..#.B..#..$C.H.N....
##2######################

A sign Arrow keys run. Space jumps.\nJump over the walls and pick up every gold bar.
B sign You can jump up two blocks high.
C sign Up and Down climb ladders.
T talk Welcome, runner!\nThe World Master hid his gold\nall over the lands.\nCollect every bar to open the way.;Press Space to close a message.
N npc Up the ladder there is a rope.\nWalk off the ledge to grab it,\nand press Down to let go.

=== level4 Dig and Climb
cam 44 h 0 v 0
.........................
.........................
.........................
...................#.....
....L.$....k.*.$...#.....
....L2##3G#####1##>#.....
....L....R.......#.#.....
....L............#<#.....
....$............#.#.....
#................#>#....#
#................#.#....#
#PTM..$.^^.$k...S....$..#
###1####2#####G###3######
..............R..........

T talk Pick up a pickaxe, then press X to dig out\nthe block under your feet.;Every pickaxe digs only one block,\nso think before you dig!;Rock blocks can not be dug at all.
M master Gold blocks hide gold inside.\nDig them out to take it.;The high ledge has more gold.\nUse the grips in the shaft to get up there.
S sign Stand under the shaft and jump.\nJump again from grip to grip.

=== level15 Mirror Land
cam 46 h 0 v 1
.........................
.........................
.........................
.........................
.........................
..R......................
.R@R..$...H.........HS.$.
..R..#1#2#H.....K...H#2#.
..........H...#3#1#.H....
#.........H...#...#.H...#
#.........H.$.#...#.H...#
#..P.T.$UNH.#3#}${#.H...#
RR1#2#3#21#3##3#2#1#1#2RR
RRRRRRRRRRRRRRRRRRRRRRRRR

T talk This land has a mirror twin.\nPress A or D to turn the world around.;You stay where you are, and the world turns\nunder your feet. What was right is now left.;The world will not turn if a wall would end up\nwhere you stand: it just turns back.;Skeletons walk the far side. Do not let one\ntouch you, and climb away from it fast!
N npc See the locked yard on the right?\nThe way in is right here: turn the world!;Then turn it back again to get out.
U sign Turn the world here to get into the yard.
S sign Your phantom walks the mirror side of the world.\nIt picks up the ghost gold you cannot reach.\nStand where its mirror image would be.
K skel

=== level10 Moving Parts
cam 48 h 0 v 0
.............................
.............................
................A............
..........g..................
.............................
.............................
.............................
..----.$W..X$...BZ...$..C....
...$..2####3######1#####.....
......#2##1###3###2##1##.....
#...........................#
#...####..h.................#
#...vvvv....................#
#PT..$.$U...$...S.m.$.NY....#
#2#1#2#3#Q....E#RRRRR#3#D#21#
#########......##############

T talk These lands are full of moving parts.;Platforms and lifts come and go.\nWait for them, step on, and stand still.;Spikes hang from the roof over there.\nWalk under them, but never jump there.
N npc The lift goes up to the high road.\nA skull guards it, and a nest\nup there keeps hatching small ones.;Past them, a rope hangs off the end\nof the road with one more gold bar.
U sign Wait for the platform and ride it across.
S sign Mines go off soon after you come near.\nKeep running, do not stop!
W sign Walk off the edge to grab the rope.\nPress Down to let go.
X sign Small skulls drop from the nest above.\nRun past between two of them.
Y sign Wait here for the lift,\nthen stand on it and ride it up to the high road.
Z sign Wait until the skull has flown up,\nthen run past under it.
g skullgen 4
h wp 4
Q plat 1 + wp 1
E wp 1
D lift 2 + wp 2
C wp 2
A skull 3 + wp 3
B wp 3

=== level5 Fire and Ice
cam 46 h 0 v 0
...........................
...........................
.x..........n............w.
...........................
...........................
#.........................#
#............f............#
#.........................#
#.........................#
#.......#.........#.......#
#.......#.........G.......#
#PT.dS..#.D..$F.E.G.N.$..$#
#4#5##RRR#6##4##RRR#5##6#4#
##5##6####4##5###6##4##5###
###########################

T talk The frost skulls have walled up the gold.\nDynamite will open the way.;Pick up a stick, stand next to a wall\nand press X. Then get away from it, fast!;Sticks of dynamite here come back\na while after you pick them up.
S sign Press X to light dynamite. Then run!\nThe blast breaks blocks, but not rock.
F sign A frost skull sits up there and drops ice.\nRun past right after it shoots.
E sign Gold blocks break too. Light one here.
n megagen 6
N npc Skulls fly out of the nest in the sky.\nWhen one charges at you, jump over it!;The gold past the ice wall is the last.\nGrab it, and this land is yours.
d dyn 1
D dyn 2
f fire 5
w wp 6
x wp 6

=== level22 Upside Down
cam 46 h 1 v 0
...........................
R##7##7###7##7##7##7##7##7R
R..........$....vv.$......R
R.........................R
R.........................R
Rx...........f...........yR
R...................#.....R
R...................#....RR
R.PT.$.U.......N.V..#.$MR@R
R#7#7##7#......#7#7#7##7##R
...........................

T talk Down here the land has a roof,\nand the roof is a land, too.;Press W or S to flip the world upside down.\nYou will walk on the other side.;Gold under the roof is taken from up there!
U sign No way across down here!\nFlip the world and walk the roof.
N npc A skull keeps shooting by the far wall.\nFlip down just after a shot goes by.;Your phantom walks the other side.\nIt can reach gold you can not.
V sign Spikes hang under the roof from here on.\nWalk down here, then flip up again by the wall.
M mega 7
f firegen 8
y wp 8
x wp 8

=== tlevel28 End of the Trial
cam 36 h 0 v 0
.............
.............
#.........RRR
#.........R$R
#..P.T..S.RRR
######7######

T talk You have reached the end of the trial.\nThank you for playing!;The very last gold bar lies in the World Master's vault.\nIn the trial the vault stays shut,\nso this level can not be completed.;Walk around and look as long as you like,\nthen press Esc to quit.
S sign The World Master's vault.\nThis is the end of the trial: it will not open here,\nand there is no more gold to find.\nThank you for playing!

=== level28 The World Master
cam 44 h 0 v 0
.........................
.........................
................RRRRR....
................RR$RR....
#.......$.......RRRRR...#
#.....#####.....RRRRR...#
#..P.T.........S.MRRR...#
#1#2##3#1#2##3#1#2##3#1##
RRRRRRRRRRRRRRRRRRRRRRRRR

T talk You made it to the World Master's hall.;This is the last land. Thank you for playing!
S sign The World Master's vault.\nThis is the end of the game: the vault never opens,\nand this level can not be completed.
M master So you found all my lands, runner.\nMy last gold bar stays in my vault.;Stay as long as you like.\nThis is where your journey ends.
""";

        /// <summary>
        /// Each entry is the number of a level&lt;n&gt; file in Source; tlevel28 has no entry, so
        /// the order file never names it.
        /// </summary>
        static readonly string[] Order = { "0", "1", "4", "15", "10", "5", "22", "28" };

        // The shipped trial levels have exactly these sizes (Game1.LoadLicenseKey exits otherwise).
        static readonly Dictionary<string, long> Sizes = new()
        {
            ["level1"] = 2527, ["level4"] = 2657, ["level15"] = 3873, ["level10"] = 4538,
            ["level5"] = 3975, ["level22"] = 3057, ["tlevel28"] = 1189,
        };

        /// <summary>
        /// One object to write: X and Y are in world units (2 per cell), Name is a Kinds key or "k"
        /// plus a computed solid kind, Id ends up as one byte, and Text is set only for signs, NPCs
        /// and masters.
        /// </summary>
        record Obj(float X, float Y, string Name, int Id, string Text);

        /// <summary>
        /// Writes the order file and every level, then fails if a level listed in Sizes came out
        /// with another length or was never written; existing files are overwritten.
        /// </summary>
        public static void Write(string contentDir)
        {
            string dir = Path.Combine(contentDir, "levels");
            Directory.CreateDirectory(dir);
            // Lines are joined with CRLF and the file ends with one, giving one number per line
            // such as "0\r\n1\r\n4\r\n...".
            File.WriteAllText(Path.Combine(dir, "level80.lvl"), string.Join("\r\n", Order) + "\r\n");
            var errors = new List<string>();
            var written = new HashSet<string>();
            // Carriage returns are stripped so lines split on '\n' alone; RemoveEmptyEntries drops
            // the empty text before the first header, leaving one part per level that starts with
            // its file name.
            foreach (string part in Source.Replace("\r", "").Split("=== ", StringSplitOptions.RemoveEmptyEntries))
            {
                string file = WriteLevel(dir, part, out long size);
                written.Add(file);
                // Levels not in Sizes, such as level0 and level28, are only printed, never
                // checked.
                bool check = Sizes.TryGetValue(file, out long expected);
                Console.WriteLine($"levels/{file}.lvl: {size} bytes" + (check ? $" (expected {expected})" : ""));
                // The "+0;-0" format shows the bytes to add or remove: a 2530-byte level1 against
                // 2527 reports -3.
                if (check && size != expected)
                    errors.Add($"{file}.lvl is {size} bytes, the game expects {expected} ({expected - size:+0;-0}): reword a text");
            }
            // A level missing from Source would otherwise go unnoticed, so each expected name must
            // have come out of the loop above.
            foreach (string file in Sizes.Keys)
                if (!written.Contains(file)) errors.Add($"{file}.lvl is missing");
            // Throwing only after both loops means every file is already on disk and all
            // mismatches are reported at once.
            if (errors.Count > 0)
                throw new InvalidDataException("Level sizes are off:\n" + string.Join("\n", errors));
        }

        static string WriteLevel(string dir, string part, out long size)
        {
            string[] lines = part.Split('\n');
            // Splitting at the first space only keeps names of several words: "level0 Main Menu"
            // gives file "level0" and name "Main Menu".
            string[] head = lines[0].Split(' ', 2);
            string file = head[0], name = head[1].Trim();
            // Tokens are read by position, so the line must follow "cam <d> h <0|1> v <0|1>"
            // exactly: s[1] is the distance, s[3] and s[5] the two flags.
            string[] s = lines[1].Split(' ', StringSplitOptions.RemoveEmptyEntries);
            float cam = float.Parse(s[1]);
            byte hor = byte.Parse(s[3]), ver = byte.Parse(s[5]);

            var map = new List<string>();
            int i = 2;
            // Map rows run from the third line up to the first blank line; trailing spaces are cut
            // so they do not widen the map.
            for (; i < lines.Length && lines[i].Trim().Length > 0; i++) map.Add(lines[i].TrimEnd());
            var tags = new Dictionary<char, string>();
            var tagOrder = new List<char>();
            // Every later non-blank line is a tag: its first character is the letter and
            // Substring(2) skips the letter and one space; tagOrder keeps the line order used when
            // objects are added.
            for (; i < lines.Length; i++)
                if (lines[i].Trim().Length > 0) { tags[lines[i][0]] = lines[i].Substring(2); tagOrder.Add(lines[i][0]); }

            int h = map.Count, w = 0;
            foreach (string row in map) w = Math.Max(w, row.Length);
            // The origin is the middle cell by integer division: level0 has 25 columns and 8 rows,
            // so cx = 12 and cy = 4.
            int cx = w / 2, cy = h / 2;
            // Cells above or below the map, or past the end of a short row, read as empty, so
            // blocks on the edges count as having nothing beyond them.
            char At(int c, int r) => r >= 0 && r < h && c >= 0 && c < map[r].Length ? map[r][c] : '.';
            // The test goes by the raw character through Cells, so every entry starting with
            // "solid" counts, including 'F' and the decorated digits, as do rock and gold blocks.
            bool Solid(int c, int r) => Cells.TryGetValue(At(c, r), out string n) && (n.StartsWith("solid") || n == "rock" || n == "goldblock");

            var objs = new List<Obj>();
            // Maps each tag letter to the world position of its one map cell.
            var tagAt = new Dictionary<char, (float, float)>();
            (float X, float Y) hero = (0, 0);
            for (int r = 0; r < h; r++)
                for (int c = 0; c < map[r].Length; c++)
                {
                    char ch = map[r][c];
                    // Columns grow to the right and rows grow downwards, so y is flipped: in
                    // level0 the 'P' at column 10, row 6 lands at x = 2*(10-12) = -4, y = 2*(4-6)
                    // = -4.
                    float x = 2 * (c - cx), y = 2 * (cy - r);
                    if (ch == '.') continue;
                    // If 'P' appears more than once the last one counts; with none the hero stays
                    // at (0, 0).
                    if (ch == 'P') { hero = (x, y); continue; }
                    // A letter defined as a tag takes precedence over its Cells meaning, and a
                    // character found in neither also lands here so the check below rejects it.
                    if (tags.ContainsKey(ch) || !Cells.TryGetValue(ch, out string what))
                    {
                        // Each tag letter must be defined and stand on exactly one cell.
                        if (!tags.ContainsKey(ch) || tagAt.ContainsKey(ch)) throw new InvalidDataException($"{file}: tag '{ch}' undefined or used twice");
                        tagAt[ch] = (x, y);
                        continue;
                    }
                    // A '+' in a Cells entry stacks several objects on one cell, e.g. '1' gives a
                    // solid block and a leaf1 decoration at the same position.
                    foreach (string o in what.Split('+'))
                    {
                        string[] p = o.Split(' ');
                        string n = p[0];
                        if (n == "solid")
                        {
                            // The kind the editor's DecorateLevel picks from the solids above and below.
                            bool up = Solid(c, r - 1), down = Solid(c, r + 1);
                            // No solid above or below gives 13, open above only gives 1, open
                            // below only gives 2, covered on both sides gives 0; a floor row at
                            // the map bottom with air above gets 13, since below the map reads as
                            // empty.
                            int kind = !up && !down ? 13 : !up ? 1 : !down ? 2 : 0;
                            // The name "k<kind>" marks a computed solid for the writer; a number
                            // after "solid", as in 'F' = "solid 10", becomes the id.
                            objs.Add(new Obj(x, y, "k" + kind, p.Length > 1 ? int.Parse(p[1]) : 0, null));
                        }
                        else objs.Add(new Obj(x, y, n, p.Length > 1 ? int.Parse(p[1]) : 0, null));
                    }
                }
            // The level name sign is placed first, at the hero start, ahead of every map object.
            objs.Insert(0, new Obj(hero.X, hero.Y, "sign", 255, name));
            // Tag objects are added after all map objects, letter by letter in the order their
            // lines appear.
            foreach (char t in tagOrder)
            {
                // A tag line whose letter never appears on the map stops the build.
                if (!tagAt.TryGetValue(t, out var pos)) throw new InvalidDataException($"{file}: tag '{t}' not on the map");
                // Tag lines split on " + " with spaces, unlike the bare '+' in Cells, so a '+'
                // inside a text only splits it when spaces surround it.
                foreach (string o in tags[t].Split(" + "))
                {
                    // Only the first space splits, so p[1] is the whole rest of the object: a text
                    // for signs and NPCs, an id for everything else.
                    string[] p = o.Split(' ', 2);
                    // The two characters backslash and n become a real newline; ';' is kept as it
                    // is.
                    string text = p.Length > 1 ? p[1].Replace("\\n", "\n") : null;
                    switch (p[0])
                    {
                        // Both "talk" and "sign" become kind 18 objects and differ only in the id
                        // byte, 254 or 0.
                        case "talk": objs.Add(new Obj(pos.Item1, pos.Item2, "sign", 254, text)); break;
                        case "sign": objs.Add(new Obj(pos.Item1, pos.Item2, "sign", 0, text)); break;
                        case "npc": case "master": objs.Add(new Obj(pos.Item1, pos.Item2, p[0], 0, text)); break;
                        // Any other word is a Kinds name with an optional numeric id: "plat 1"
                        // gives a platform with id 1, "skel" gets id 0, and a non-numeric rest
                        // makes int.Parse throw.
                        default: objs.Add(new Obj(pos.Item1, pos.Item2, p[0], text == null ? 0 : int.Parse(text), null)); break;
                    }
                }
            }

            string path = Path.Combine(dir, file + ".lvl");
            // BinaryWriter writes little-endian floats and length-prefixed UTF-8 strings; the
            // header takes 23 bytes: camera 4, two flag bytes, hero x, y and z 12, one zero byte
            // and the object count 4.
            using (var bin = new BinaryWriter(File.Create(path)))
            {
                bin.Write(cam);
                bin.Write(hor);
                bin.Write(ver);
                bin.Write(hero.X); bin.Write(hero.Y); bin.Write(0f);
                bin.Write((byte)0);
                // The object count is written as a float, not as an int.
                bin.Write((float)objs.Count);
                foreach (Obj o in objs)
                {
                    // A computed solid takes its kind number from its name and the same scale as
                    // "solid" in Kinds; any other name must be a Kinds key, or the lookup throws.
                    var k = o.Name[0] == 'k' && char.IsDigit(o.Name[1]) ? (int.Parse(o.Name.Substring(1)), .8f, .65f, 1f) : Kinds[o.Name];
                    // Each object takes 26 bytes before any text: position 12, scale 12, then one
                    // byte each for kind and id.
                    bin.Write(o.X); bin.Write(o.Y); bin.Write(0f);
                    bin.Write(k.Item2); bin.Write(k.Item3); bin.Write(k.Item4);
                    bin.Write((byte)k.Item1);
                    // Only the low byte of the id is kept, so ids must stay within 0 to 255.
                    bin.Write((byte)o.Id);
                    // Only signs (18), NPCs (29) and masters (30) carry a string, which adds a
                    // length byte below 128 UTF-8 bytes (two bytes from 128 up) plus the bytes
                    // themselves; so rewording an ASCII text shifts the file size by one byte per
                    // character.
                    if (k.Item1 == 18 || k.Item1 == 29 || k.Item1 == 30) bin.Write(o.Text ?? "");
                }
            }
            // The length is read after the using block has closed the stream, so every buffered
            // byte is counted.
            size = new FileInfo(path).Length;
            return file;
        }
    }
}
