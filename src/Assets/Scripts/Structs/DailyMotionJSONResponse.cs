/*
 * Serializable struct holding one thumbnail_720_url string for JSON parsing.
 */
using System;

[Serializable]
struct DailyMotionJSONResponse
{
    public string thumbnail_720_url;
}
