/*
 * Builds one age column of a tech tree UI. InitializeToAge looks up the age's deck and base tech
 * through ATechManager, fills in the title and info icon, then creates a tech panel under the grid
 * for each qualifying card. The created panels are kept in TechPanels, which backs Refresh and
 * every research count. ForceResearch forwards to the parent dialog stored during initialization.
 * When AgeTitleText may be unassigned, SafeSetup has to run before InitializeToAge, because
 * InitializeToAge reads that field directly.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ElveNo
{
	public class AAgeTechPanel : MonoBehaviour
	{
		public GameObject AgeTitleText;
		public GameObject AgeIconInfoButton;
		public GameObject AgeTechGrid;
		public GameObject TechPanelPrefab;

		/// <summary>
		/// Taken from the age deck. It feeds the Infopedia content code and the age number used by
		/// IsActiveAge.
		/// </summary>
		[HideInInspector] protected ACard BaseTechCard;
		protected ADeck TechDeck;
		protected APlayer ActivePlayer;
		protected ATechTreeDialog ParentTechTree;
		/// <summary>
		/// Holds only the panels built by CreateTechPanel, so hidden and filtered cards are never
		/// counted.
		/// </summary>
		[HideInInspector] protected List<ATechPanel> TechPanels = new List<ATechPanel>( );


		public void SafeSetup( )
		{
			if (AgeTitleText == null)
			{
                // Transform.Find with a plain name searches only the direct children of this
                // object.
                Transform ageTitleTransform = transform.Find( "AgeTitleTMP" );
                AgeTitleText = ageTitleTransform.gameObject;
            }
        }

		public void InitializeToAge( ATechTreeDialog parentTechTree, APlayer player, string ageTechName )
		{
			ParentTechTree = parentTechTree;
			ActivePlayer = player;

			// Get the card and deck
			ADeck ageDeck = ATechManager.Instance.GetAgeDeckFromTechName( ageTechName );
			// Two base-tech lookups are made: this one from the deck, and the one below from the
			// age name. The title and icon use the second card; the Infopedia code and IsActiveAge
			// use this one.
			BaseTechCard = ATechManager.Instance.GetBaseTechFromAgeDeck( ageDeck );
			string deckName = ATechManager.Instance.GetAgeDeckName( ageTechName );
			ACard ageBaseTechCard = ATechManager.Instance.GetBaseTechFromAge( ageTechName );

			// Setup the title
			string ageTitle = ATechManager.Instance.GetAgeTitle( ageBaseTechCard );
			AgeTitleText.GetComponent< TextMeshProUGUI >( ).text = ageTitle;
            Sprite ageIcon = ATechManager.Instance.GetAgeImage( ageBaseTechCard );

            // Setup our info button
            if (AgeIconInfoButton != null)
            {
				Image ageImage = AgeIconInfoButton.GetComponent< Image >( );
				ageImage.sprite = ageIcon;
				AInfopediaShortcut shortcut = AgeIconInfoButton.GetComponent< AInfopediaShortcut >( );
				if (shortcut != null)
				{
					shortcut.InfopediaContentCode = AInfopediaData.Instance.CreateContentCode( AInfopediaTopicType.ITT_Age, BaseTechCard.ID );
				}
            }

			// Use the deck now that we have the correct name
			TechDeck = ADeckManager.Instance.GetDeck(  deckName, false );

			// Build out the cards
			foreach (ACard card in TechDeck.Definition)
			{
				// Hidden cards are skipped first. Of the remaining cards, only tech-subtype cards
				// without the age-advance tag and without the age-base-tech tag get a panel.
				if (card.CardTags.HasTag(ATechManager.cCardTagTechHidden))
				{
					continue;
				}

				// Filter out some cards
				if (card.IsSubtype( CardSubtype.CST_Tech ) &&
					card.CardTags.HasTag( ATechManager.cCardTagAgeAdvance ) == false &&
					card.CardTags.HasTag( APlayer.cCardTagAgeBaseTech ) == false)
				{
					// Build out the panel
					CreateTechPanel( card );
				}
			}

			// Update the grid to include the techs
			LayoutRebuilder.MarkLayoutForRebuild( AgeTechGrid.transform as RectTransform );
		}

        protected void CreateTechPanel(ACard techCard)
        {
			// The panel is parented under the grid and initialized before it is activated. It is
			// then recorded so Refresh and the counts can reach it.
			GameObject techPanelObj = Object.Instantiate( TechPanelPrefab, AgeTechGrid.transform );
            ATechPanel techPanel = techPanelObj.GetComponent< ATechPanel >( );
			techPanel.InitializeForTech( this, ActivePlayer, techCard );
			techPanelObj.SetActive( true );
			TechPanels.Add( techPanel );
		}

		public void Refresh( )
		{
			foreach (ATechPanel panel in TechPanels)
			{
				panel.Refresh( );
			}
		}

		public void ForceResearch( ACard techToForceResearch )
		{
			ParentTechTree.ForceResearch( techToForceResearch, false );
		}

		public bool IsActiveAge( )
		{
			int latestChosenAge = ATechManager.Instance.GetLatestChosenAgeNumber( );
			// The age mapped from the base tech is shifted down by one before the comparison. For
			// example, a base tech for age 2 makes this panel active when the latest chosen age
			// number is 1.
			int thisAgeNum = ATechManager.Instance.GetAgeForBaseTech( BaseTechCard ) - 1;

			return (latestChosenAge == thisAgeNum);
		}

		public bool HasResearchedAllTechs( )
		{
			// Uses >=, so an age with no panels counts as fully researched.
			return (GetNumberOfTechsResearched( ) >= GetNumberOfResearchableTechs( ));
		}

		public int GetNumberOfResearchableTechs( )
		{
			return TechPanels.Count;
		}

		public int GetNumberOfRequiredTechs( )
		{
			// Returns a fixed 3, whatever the number of panels.
			return 3;
		}

		public int GetNumberOfTechsResearched( )
		{
			int count = 0;
			foreach (ATechPanel panel in TechPanels)
			{
				if (panel.IsResearched( ))
					count++;
			}

			return count;
		}
	}
}
