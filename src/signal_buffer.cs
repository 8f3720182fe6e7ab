/*
 * A growable ring buffer of timestamped samples that keeps about the last buf_seconds of data.
 * add_sample first drops entries older than the new time minus the window, then writes at end and
 * advances it, growing the list when the ring is full. data enumerates from start to end in
 * insertion order, and the start and end getters read the oldest and newest entries.
 */
using System.Collections.Generic;
using UnityEngine;

public struct signal_dat<T>{
	public T sample;
	public float t;
	public signal_dat(T new_sample, float new_t) {
		sample = new_sample;
		t = new_t;
	}
}

public class signal_buffer<T>
{
	private List<signal_dat<T>> buffer;
	private float buf_seconds;
	private int start, end;

	public signal_buffer (float seconds) {
		buf_seconds = seconds;
		buffer = new List<signal_dat<T>>();
		// One placeholder slot gives end a writable entry from the start. Until a sample is added,
		// start equals end, data yields nothing, and get_end wraps round to this slot.
		buffer.Add(new signal_dat<T>(default(T), -99999));
		start = 0;
		end = 0;
	}

	private void clean_buffer(float t_new_sample) {
		float t = t_new_sample - buf_seconds;
		// Entries exactly at the cutoff are kept. With a 2 second window and a new sample at t 10,
		// entries with t below 8 are dropped.
		while(start != end) {
			if (buffer[start].t >= t) break;
			start++;
			if (start >= buffer.Count) start = 0;
		}
	}

	private void increment_end() {
		end++;
		if (end >= buffer.Count) end = 0;
		// The ring is full when end reaches start. Copying the entries from start to the old list
		// end onto the tail and moving start onto the copies frees the slots from end up to the
		// old length for writing. data still yields them oldest first.
		if (end == start) {
			int n = buffer.Count;
			while (start < n) {
				buffer.Add(buffer[start]);
				start++;
			}
		}
	}

	public void add_sample(T sample, float t) {
		clean_buffer(t);
		buffer[end] = new signal_dat<T>(sample, t);
		increment_end();
	}

	public IEnumerable<signal_dat<T>> data() {
		// The slot at end is the next write position and holds no live sample, so the walk stops
		// before it.
		for (int i=start; i!=end;) {
			yield return buffer[i];
			++i;
			if (i >= buffer.Count) i = 0;
		}
	}

	public signal_dat<T> get_end() {
		int ind = end;
		ind--;
		if (ind < 0) ind = buffer.Count-1;
		return buffer[ind];
	}

	public signal_dat<T> get_start() {
		return buffer[start];
	}

	public float t_end() {
		return get_end().t;
	}

	public float t_start() {
		return get_start().t;
	}

	public T sample_end() {
		return get_end().sample;
	}

	public T sample_start() {
		return get_start().sample;
	}

	public void print_buf() {
		Debug.Log("buffer:");
		foreach(signal_dat<T> entry in data()) {
			Debug.Log("" + entry.sample + " " + entry.t);
		}
	}
}
