/*
 * On key presses it logs date conversions. P logs the current time plainly and as Json.NET output.
 * C deserializes each DateStringToConfirm entry as JSON into a DateTime. Space parses each
 * DateStringToPrint entry with DateTime.Parse and logs its JSON form.
 */
using UnityEngine;
using Newtonsoft.Json;
using System;

public class DateFinder : MonoBehaviour 
{
    public string[] DateStringToPrint;
    public string[] DateStringToConfirm;

	void Update () 
    {
        if (Input.GetKeyDown(KeyCode.P))
        {
            Debug.Log(System.DateTime.Now.ToString());

            string newDateString = JsonConvert.SerializeObject(System.DateTime.Now);

            Debug.Log(newDateString);
        }

        if (Input.GetKeyDown(KeyCode.C))
        {
            for (int i = 0; i < DateStringToConfirm.Length; i++)
            {
                DateTime date = JsonConvert.DeserializeObject<DateTime>(DateStringToConfirm[i]);

                Debug.Log(date.ToString());
            }
        }
        

        if (Input.GetKeyDown(KeyCode.Space))
        {
            for (int i = 0; i < DateStringToPrint.Length; i++)
            {
                // DateTime.Parse reads the text with the current culture's date format.
                DateTime myDate = System.DateTime.Parse(DateStringToPrint[i]);

                string newDateString = JsonConvert.SerializeObject(myDate);

                Debug.Log(newDateString);
            }            
        }
	}

    
}
