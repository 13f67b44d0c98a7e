/*
 * Holds the ordered course list and recomputes each course's stats and lock state; a course is
 * unlocked only when every earlier course is completed, unless all were force-unlocked.
 */
using System.Collections.Generic;
using com.draritec.lib;
using UnityEngine;

public static class Courses
{
	public static List<Course> all = new List<Course>();
	static bool forceUnlockAll = false;

	public static void Add(string id)
	{
		var course = new Course();
		course.id = id;
		course.Update();
		all.Add(course);
	}

	public static Course Find(string id)
	{
		//Find the course with this id
		foreach (var c in all)
			if (c.id == id)
				return c;

		return null;
	}
	
	public static void Update()
	{
		//Check unlock statuses
		var prevCompleted = true;
		foreach (var c in all)
		{
			c.Update();
			// prevCompleted is read before this course can clear it, so the first course is never
			// locked.
			c.isLocked = !prevCompleted && !forceUnlockAll;
			if (!c.isCompleted)
				prevCompleted = false;
		}
	}

	public static void UnlockAll()
	{
		foreach (var c in all)
			c.isLocked = false;

		forceUnlockAll = true;
		
		Analytics.Track("CheatActivated", new Dictionary<string, object>
		                {
			{"cheat", "UnlockAll"}
		});
	}

}
