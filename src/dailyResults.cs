/*
 * Shows the ranking of the previous day's daily dungeon, once per server day, to a player who won
 * it. CheckResults goes on only when a username and an ID are stored. CoCheckTime reads the server
 * time and takes the day before it. If no date is stored under hasDisplayedDailyResultsForDate, or
 * that day differs from the stored date, it saves the day and starts CoDisplayResults.
 * CoDisplayResults asks the server whether the player won on that date, fetches the stats and
 * nearby ranks as JSON, turns them into "rank,score,name" strings and passes them to a new
 * DailyResultsController panel. The date is saved before any of these requests, so a failed fetch
 * is not retried on the same day.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Holoville.HOTween;

public class DailyResults : MonoBehaviour {

	public void CheckResults(){
		if(!string.IsNullOrEmpty(ObscuredPrefs.GetString("username")) && !string.IsNullOrEmpty(ObscuredPrefs.GetString("ID"))){
			StartCoroutine(CoCheckTime());
		}
	}

	//get servertime and verify that this is a new day
	private IEnumerator CoCheckTime(){
		bool InternetConnectivity = true;
		if(InternetConnectivity){
			//check time
			string url = "http://www.studio.example/time";
			WWW servertime = new WWW(url);
			yield return servertime;
			if(servertime.error == null){
				//parse servertime
				DateTime time;
				time = new DateTime();
				string serverReply = Encoding.UTF8.GetString(servertime.bytes);
				// The server reply must match ddMMyyyyHHmmss exactly. Any other reply throws, and
				// the coroutine ends without showing anything.
				time = DateTime.ParseExact(serverReply,"ddMMyyyyHHmmss",null);

				DateTime yesterday = time;
				yesterday -= TimeSpan.FromDays(1);

				// With no stored date, the results are shown straight away.
				if(String.IsNullOrEmpty(ObscuredPrefs.GetString("hasDisplayedDailyResultsForDate"))){
					ObscuredPrefs.SetString("hasDisplayedDailyResultsForDate",yesterday.ToString());
					ObscuredPrefs.Save();
					StartCoroutine(CoDisplayResults());
				} else {
					// Only the calendar dates are compared, so the results appear at most once per
					// server day.
					if(Convert.ToDateTime(ObscuredPrefs.GetString("hasDisplayedDailyResultsForDate")).Date != yesterday.Date){
						ObscuredPrefs.SetString("hasDisplayedDailyResultsForDate",yesterday.ToString());
						ObscuredPrefs.Save();
						StartCoroutine(CoDisplayResults());
					}
				}
			}
		}
	}


	private IEnumerator CoDisplayResults(){
		
		// Reads back the date that CoCheckTime has just stored.
		DateTime yesterday = Convert.ToDateTime(ObscuredPrefs.GetString("hasDisplayedDailyResultsForDate"));
		
		//Check if player qualified
		string url = "http://studio.example/CardCrawl/Daily/CheckIfPlayerWonAtDate.php?year=" + yesterday.Year + "&month=" + yesterday.Month + "&day=" + yesterday.Day + "&ID=" + ObscuredPrefs.GetString("ID");
		WWW result = new WWW(url);
		yield return result;
		// A reply that is not a boolean literal throws in bool.Parse and ends the coroutine.
		if(result.error == null && bool.Parse(result.text)){

			//Get JSON of result list
			url = "http://studio.example/CardCrawl/Daily/GetStatsForDateAndPlayer.php?year=" + yesterday.Year + "&month=" + yesterday.Month + "&day=" + yesterday.Day + "&ID=" + ObscuredPrefs.GetString("ID");
			WWW json = new WWW(url);
			yield return json;

			if(json.error == null){

				print(json.text);

				var dict = MiniJSON.Json.Deserialize(json.text) as Dictionary<string, object>;

				List<object> listArray = dict["daily"] as List<object>;
				
				int players = 0;
				int won = 0;
				int lost = 0;

				List<string> rankList = new List<string>();
				
				// Each element overwrites players, won and lost, so the counts come from the last
				// element. Rank entries from all elements are appended.
				foreach(object objList in listArray) {
					
					Dictionary<string, object> listData = objList as Dictionary<string, object>;
					
					players = int.Parse((string)listData["players"]);
					won = int.Parse((string)listData["won"]);
					lost = int.Parse((string)listData["lost"]);
					
					List<object> first = listData["first"] as List<object>;
					List<object> second = listData["second"] as List<object>;
					List<object> third = listData["third"] as List<object>;
					
					List<object> above = listData["abovePlayer"] as List<object>;
					List<object> player = listData["player"] as List<object>;
					List<object> below = listData["belowPlayer"] as List<object>;
					
					// The top three get the fixed ranks 1, 2 and 3. The panel adds an ellipsis
					// after the third string in the list.
					foreach(object objFirst in first){
						Dictionary<string, object> dict1 = objFirst as Dictionary<string, object>;
						rankList.Add("1," + (string)dict1["score"] + "," + (string)dict1["name"]);
					}
					
					foreach(object objSecond in second){
						Dictionary<string, object> dict2 = objSecond as Dictionary<string, object>;
						rankList.Add("2," + (string)dict2["score"] + "," + (string)dict2["name"]);
					}
					
					foreach(object objThird in third){
						Dictionary<string, object> dict3 = objThird as Dictionary<string, object>;
						rankList.Add("3," + (string)dict3["score"] + "," + (string)dict3["name"]);
					}
					
					foreach(object objAbove in above){
						Dictionary<string, object> dict4 = objAbove as Dictionary<string, object>;
						// Neighbour slots whose rank is "empty" are skipped.
						if((string)dict4["rank"] != "empty"){
							rankList.Add((string)dict4["rank"] + "," +(string)dict4["score"] + "," + (string)dict4["name"]);
						}
					}
					
					foreach(object objPlayer in player){
						Dictionary<string, object> dict5 = objPlayer as Dictionary<string, object>;
						if((string)dict5["rank"] != "empty"){
							rankList.Add((string)dict5["rank"] + "," +(string)dict5["score"] + "," + (string)dict5["name"]);
						}
					}
					
					foreach(object objBelow in below){
						Dictionary<string, object> dict6 = objBelow as Dictionary<string, object>;
						if((string)dict6["rank"] != "empty"){
							rankList.Add((string)dict6["rank"] + "," +(string)dict6["score"] + "," + (string)dict6["name"]);
						}
					}
				}
				
				
				// Create parents the panel and animates it in. The label is an unpadded
				// day.month.year.
				GameObject dailyResultsMenu = Instantiate(Resources.Load("dailyResultsMenu")) as GameObject;
				DailyResultsController dailyResultsMenuController = dailyResultsMenu.GetComponent<DailyResultsController>();
				
				string label = yesterday.Day + "." + yesterday.Month + "." + yesterday.Year;
				dailyResultsMenuController.Create(players,won,lost,rankList,label);
			}

		}
		

	}
}
