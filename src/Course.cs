using System.Collections.Generic;
using com.draritec.lib;
using UnityEngine;

public class Course {

	public string id;
	public bool isCompleted;
	public int stars;
	public int totalStars;
	public List<Level> levels;

	public bool isLocked = true;
	bool initialising = true;

	public void Update()
	{
		// Rebuilt on every Update, so levels keep Levels.all order and hole numbers follow that
		// order.
		levels = new List<Level>();

		//Assume course has been completed, now to test the assumption
		var preCompleted = isCompleted;
		isCompleted = true;

		// Stars for a completed course with 5 levels: 2 need FloorToInt(7.5) = 7, 3 need 15. An
		// empty course counts as completed with 3 stars.
		totalStars = 0;
		foreach (var l in Levels.all)
		{
			//Ignores levels that aren't in this course
			if (l.GetMeta<string>("Course") != id)
				continue;

			//Calculate number of stars
			totalStars += l.stars;

			//If a single level isn't completed, the course may not be completed
			if (!l.completed)
				isCompleted = false;

			//Assign hole numbers for reference later
			l.SetMeta("HoleNumber", levels.Count + 1);
			levels.Add(l);
		}

		// Course has just been completed!
		if (isCompleted && !preCompleted && !initialising)
			App.askForRating = true;
		
		//Calculate number of those stars
		//By default, one star for beating the course
		stars = isCompleted ? 1 : 0;

		//Two stars if 1.5x number of levels
		if (isCompleted && totalStars >= Mathf.FloorToInt(levels.Count*1.5f))
			stars = 2;

		//Three stars if three for each level
		if (isCompleted && totalStars >= levels.Count*3)
			stars = 3;

		// The first Update only records the starting state, so a course already complete on load
		// never asks for a rating.
		initialising = false;
	}
}
