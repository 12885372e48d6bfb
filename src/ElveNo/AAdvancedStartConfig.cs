using System.Collections.Generic;
using System.Xml; 
using System.Xml.Serialization; 

namespace ElveNo {
  public class ARegionStartConfig {
    public int Population;
    public int FreeBuildingProduction;
    public int Expansion;
    public int ImprovementPoints;
    public int Towns;

    /// <summary>
    /// Each army is written as its own Army element inside Armies.
    /// </summary>
    [XmlArrayItem(ElementName="Army")]
    public List<string> Armies = new List<string>();
  }

  public class AAdvancedStartAction {
    public AAdvancedStartActionType ActionType;
    public int PlayerNum;
    public int RegionConfigIndex;
  }

  /// <summary>
  /// One advanced start (a StartConfig element of AdvancedStarts). Nothing in the game reads its
  /// contents yet.
  /// </summary>
  public class AAdvancedStartConfig {
  }

  [XmlRoot("AdvancedStarts")]
  public class AAdvancedStartConfigWrapper {
    /// <summary>
    /// StartConfig elements sit directly under the AdvancedStarts root, with no wrapping array
    /// element.
    /// </summary>
    [XmlElement("StartConfig")]
    public AAdvancedStartConfig[] Entries;
  }
}
