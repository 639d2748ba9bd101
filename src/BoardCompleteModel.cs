 /*
  * Serializable record of one finished board's star count and score.
  */
 using System;

[Serializable]
public class BoardCompleteModel 
{
	public int Stars;
	public int Score;

	public BoardCompleteModel(int stars, int score)
	{
		Stars = stars;
		Score = score;
	}
}
