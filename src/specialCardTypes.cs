/*
 * Holds the special card type names and a cost array, both with 40 entries, so one index reaches
 * both; index 5 gives killingBlow and 25.
 */
using System.Collections.Generic;

public class specialCardTypes {

	public static List<string> cardTypes = new List <string>{"sap","vanish","leech","sacrifice","potionMorph","killingBlow",
															"exchange","steal","swipe","bash","reflect","betrayal","revive",
															"frenzy","deadlyShot","trade","swap","morph","buff","midas",
															"abilityMorph","trap","shield","bleed","suicide","bloodpact",
															"headhunt","battlecry","resurrect","duplicate","poisen","doom",
															"bribe","stab","heist","tame","feast","chaos","faith","champion"};
	/// <summary>
	/// Costs run 1 to 5, then 25 and 50, then rise by 25 from 100 to 800 and by 50 up to 1000.
	/// </summary>
	public static int[] specialCardCost = new int[]{1,2,3,4,5,25,50,100,125,150,175,200,225,250,275,300,325,350,375,400,425,450,475,500,525,550,575,600,625,650,675,700,725,750,775,800,850,900,950,1000};
}
