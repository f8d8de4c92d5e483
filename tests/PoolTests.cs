/*
 * Builds an inactive prefab and pool, then activates the pool so it fills itself. It takes six
 * copies and returns one twice, checking the children left under the pool, each copy's state and
 * pool fields, and that a returned copy is the next one handed out.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// ObjectPool with PoolableObject: copies handed out, the pool growing five at a time, taking back.
public class PoolTests
{
	[Fact]
	public void PoolGrowsByFiveWhenEmptyAndTakesObjectsBackOnlyOnce()
	{
		TestWorld.Fresh();
		var prefab = new GameObject("Apple");
		prefab.SetActive(false);
		prefab.AddComponent<PoolableObject>();
		var poolObject = new GameObject("ApplePool");
		poolObject.SetActive(false);
		ObjectPool pool = poolObject.AddComponent<ObjectPool>();
		pool.prefab = prefab;
		poolObject.SetActive(true);

		Assert.Equal(5, pool.transform.childCount);
		Assert.All(pool.transform.Cast<Transform>(), t => Assert.False(t.gameObject.activeSelf));

		GameObject[] taken = Enumerable.Range(0, 6).Select(_ => pool.Get()).ToArray();
		Assert.Equal(6, taken.Distinct().Count());
		// Six takes from five children force one growth of five: 5 − 5 + 5 − 1 = 4 left under the
		// pool.
		Assert.Equal(4, pool.transform.childCount);
		Assert.All(taken, o =>
		{
			Assert.True(o.activeSelf);
			Assert.Null(o.transform.parent);
			Assert.Same(pool, o.GetComponent<PoolableObject>().objectPool);
			Assert.False(o.GetComponent<PoolableObject>().isInPool);
		});

		pool.Return(taken[0]);
		// The second Return of the same copy changes nothing, so the count below is 5, not 6.
		pool.Return(taken[0]);
		Assert.False(taken[0].activeSelf);
		Assert.Same(pool.transform, taken[0].transform.parent);
		Assert.Equal(5, pool.transform.childCount);
		Assert.Same(taken[0], pool.Get());
		Assert.NotSame(taken[0], pool.Get());
		Assert.DoesNotContain(Engine.LogHistory, l => l.StartsWith("Exception"));
	}
}
