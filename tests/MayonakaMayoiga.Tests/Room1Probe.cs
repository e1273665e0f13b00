using System.Collections.Generic;
using MayonakaMayoiga;
using Microsoft.Xna.Framework;

/// <summary>
/// Room 1 with the state its tests read opened up.
/// </summary>
public class Room1Probe : GameStage_Room1
{
    // Places of Room1's own lines after its START line, in _save's order.
    public const int Phase = 1, HaveSakura = 2, HaveStick = 6, HusumaOpen = 22, StickNum = 39, OutsideGet = 56;
    public const int WalkMode = 1, EventMode = 2, MenuMode = 3;

    public Room1Probe(Game game) : base(game) { }

    /// <summary>
    /// A room as Game1 gives it: built, loaded from stage lines when there are any, initialized.
    /// </summary>
    public static Room1Probe Open(Game game, List<string> lines = null)
    {
        Room1Probe room = new Room1Probe(game);
        if (lines != null)
        {
            room.load(lines);
        }
        room.Initialize();
        return room;
    }

    public int Mode { get { return (int)currentMode; } }
    public Figure3D Figure { get { return currentFigure3D; } }
    public List<Event> Events { get { return currentEvents; } }
    public RoomMenu Menu { get { return currentMenu; } }
    public static string StickName { get { return stickName; } }
    public static string SakuraName { get { return sakuraName; } }
    public static string MizusashiName { get { return mizusashiNowaterName; } }

    public bool CheckWalk() { return _checkEventInWalk(); }

    /// <summary>
    /// The mouse walk's search for a spot past an obstacle, toward a clicked floor point.
    /// </summary>
    public bool FindPosMouse(Vector3 target)
    {
        mouseL3DPos = target;
        Vector3 direction = target - currentFigure3D.Position3D.toVector3();
        direction.Normalize();
        return findPos_mouse(direction.X, -direction.Z);
    }

    public List<string> Lines()
    {
        List<string> lines = new List<string>();
        save(lines);
        return lines;
    }

    /// <summary>
    /// This room's stage lines with some of Room1's own values replaced.
    /// </summary>
    public List<string> LinesWith(params (int place, string value)[] values)
    {
        List<string> lines = Lines();
        int start = lines.IndexOf("Room1 START ----------");
        foreach ((int place, string value) in values)
        {
            lines[start + place] = value;
        }
        return lines;
    }

    public string Value(int place)
    {
        List<string> lines = Lines();
        return lines[lines.IndexOf("Room1 START ----------") + place];
    }
}
