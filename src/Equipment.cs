/*
 * Stores six equipment indices and converts them to and from a comma-separated string. ToString
 * writes them in a fixed order, and the string constructor reads them back in that same order. The
 * id-based constructor converts each item id to its index through Global, and boost is set to zero
 * there.
 */
using UnityEngine;

[System.Serializable]
public struct Equipment
{
  public int colour;
  public int weapon;
  public int hat;
  public int face;
  public int tail;
  public int boost;

  public Equipment(int a_colour, int a_weapon, int a_hat, int a_face, int a_tail, int a_boost)
  {
    colour = a_colour;
    weapon = a_weapon;
    hat    = a_hat;
    face   = a_face;
    tail   = a_tail;
    boost  = a_boost;
  }

  public Equipment(string a_colour, string a_weapon, string a_hat, string a_face, string a_tail)
  {
    colour = Global.GetIndexOfItemWithId(SelectionMenuEquipment.EquipmentTypes.COLOR, a_colour, true);
    weapon = Global.GetIndexOfItemWithId(SelectionMenuEquipment.EquipmentTypes.WEAPON, a_weapon, true);
    hat    = Global.GetIndexOfItemWithId(SelectionMenuEquipment.EquipmentTypes.HAT, a_hat, true);
    face   = Global.GetIndexOfItemWithId(SelectionMenuEquipment.EquipmentTypes.FACE, a_face, true);
    tail   = Global.GetIndexOfItemWithId(SelectionMenuEquipment.EquipmentTypes.TAIL, a_tail, true);
    // This constructor takes no boost id, so boost always starts at zero.
    boost  = 0;
  }

  public Equipment(string config)
  {
    colour = 0;
    weapon = 0;
    hat    = 0;
    face   = 0;
    tail   = 0;
    boost  = 0;

    // Parsing needs exactly six parts: "1,2,3,4,5" has five, so every field stays zero. A
    // non-numeric part such as "1,x,0,0,0,0" makes int.Parse throw.
    string[] indices = config.Split(',');
    if (indices.Length == 6)
    {
      colour = int.Parse(indices[0]);
      weapon = int.Parse(indices[1]);
      hat    = int.Parse(indices[2]);
      face   = int.Parse(indices[3]);
      tail   = int.Parse(indices[4]);
      boost  = int.Parse(indices[5]);
    }
  }

  public override string ToString()
  {
    // The field order matches the string constructor, so "3,1,0,2,0,1" parses back to the same
    // values.
    return string.Format("{0},{1},{2},{3},{4},{5}", colour, weapon, hat, face, tail, boost);
  }
}
