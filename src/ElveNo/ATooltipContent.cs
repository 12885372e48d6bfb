/*
 * Carries a tooltip's header, text and optional good-chain data. HasContent is true when the text
 * is non-empty or chain data is set; a header alone does not count.
 */
using UnityEngine;

namespace ElveNo
{
  public class ATooltipContent
  {
		public string Header;
		public string Text;
    public AGoodsChainData GoodChainData;

		public ATooltipContent(string text = "")
		{
			this.Text = text;
    }

    public bool HasContent()
    {
      if( !string.IsNullOrEmpty(Text) ) { return true; }
      if( GoodChainData != null ) { return true; }
      
      return false;
    }
  }
}
