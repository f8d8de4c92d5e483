/*
 * Keeps a sliding window of the most recent numbers and reports their mean and minimum, with size
 * mirroring the queue's count.
 */
using System.Collections;
using System.Collections.Generic;

public class NumberAverager {
	// Fields
	int howManyNumbersToKeep;
	int size;
	Queue<float> numbers;

	// Methods
	public NumberAverager(int _howManyNumbersToKeep) {
		howManyNumbersToKeep = _howManyNumbersToKeep;
		numbers = new Queue<float>();
	}

	public void AddNumber(float number) {
		numbers.Enqueue(number);
		size++;

		// The oldest values go first. With 3 kept, adding 1, 2, 3, 4 leaves 2, 3, 4 with an
		// average of 3. A limit of zero or less empties the queue on every add.
		while(size > howManyNumbersToKeep) {
			numbers.Dequeue();
			size--;
		}
	}

	public void Clear() {
		numbers.Clear();
		size = 0;
	}

	public float GetAverage() {
		if(size == 0)
			return 0;

		double total = 0;

		foreach(float number in numbers)
			total += number;

		float average = (float)total / size;

		return average;
	}
	

	public float GetMinimum() {
		if(size == 0)
			return 0;

		bool firstLoop = true;
		float minimum = 0;
	
		foreach(float number in numbers) {
			if(firstLoop || number < minimum) {
				firstLoop = false;
				minimum = number;
			}
		}

		return minimum;
	}
}
