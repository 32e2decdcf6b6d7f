/*
 * Registers twelve statistics with Statistics, each starting at 0: six running totals for kills,
 * deaths, throws, light attacks, strong attacks and headshots, and six per-level counterparts. The
 * level entries differ from the totals in their fourth argument and pass the name of their
 * matching total as a fifth, pairing each level counter with one total. The public name constants
 * let other code refer to the same entries.
 */
using UnityEngine;

public class PTTRStatistics
{
	public const string Stat_TotalKills = "TotalKills";
	public const string Stat_TotalDeaths = "TotalDeaths";
	public const string Stat_TotalThrows = "TotalThrows";
	public const string Stat_TotalLightAttacks = "TotalLightAttacks";
	public const string Stat_TotalStrongAttacks = "TotalStrongAttacks";
    public const string Stat_TotalHeadshots = "TotalHeadshots";

	public const string Stat_LevelKills = "LevelKills";
	public const string Stat_LevelDeaths = "LevelDeaths";
	public const string Stat_LevelThrows = "LevelThrows";
	public const string Stat_LevelLightAttacks = "LevelLightAttacks";
	public const string Stat_LevelStrongAttacks = "LevelStrongAttacks";
    public const string Stat_LevelHeadshots = "LevelHeadshots";
	
	public void InitStatistics()
	{
		Statistics.SetupStatistic(Stat_TotalKills, 0f, true, true);
		Statistics.SetupStatistic(Stat_TotalDeaths, 0f, true, true);
		Statistics.SetupStatistic(Stat_TotalThrows, 0f, true, true);
		Statistics.SetupStatistic(Stat_TotalLightAttacks, 0f, true, true);
		Statistics.SetupStatistic(Stat_TotalStrongAttacks, 0f, true, true);
        Statistics.SetupStatistic(Stat_TotalHeadshots, 0f, true, true);
		
		Statistics.SetupStatistic(Stat_LevelKills, 0f, true, false, Stat_TotalKills);
		Statistics.SetupStatistic(Stat_LevelDeaths, 0f, true, false, Stat_TotalDeaths);
		Statistics.SetupStatistic(Stat_LevelThrows, 0f, true, false, Stat_TotalThrows);
		Statistics.SetupStatistic(Stat_LevelLightAttacks, 0f, true, false, Stat_TotalLightAttacks);
		Statistics.SetupStatistic(Stat_LevelStrongAttacks, 0f, true, false, Stat_TotalStrongAttacks);
        Statistics.SetupStatistic(Stat_LevelHeadshots, 0f, true, false, Stat_TotalHeadshots);
	}
}
