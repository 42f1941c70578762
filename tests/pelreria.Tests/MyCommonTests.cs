/*
 * Unit tests for SplitBuffer's line splitting and for MyTime's Unix-time conversion and date
 * parsing.
 */
using System;
using System.Collections.Generic;
using pelreria.MyCommon;
using Xunit;

namespace pelreria.Tests {
    public class MyCommonTests {
        [Fact]
        public void SplitBufferRaisesCompletePartsAndKeepsTheTail() {
            var raised = new List<List<string>>();
            var buffer = new SplitBuffer( this , "\n" );
            buffer.AddedEvent += ( sender , e ) => raised.Add( e.AddedStringList );

            // "a\nb" raises ["a"] and keeps "b"; "c\nd" joins onto it as "bc\nd", raises ["bc"]
            // and keeps "d".
            buffer.Add( "a\nb" );
            buffer.Add( "c\nd" );
            // Clear drops the pending "d", so the last Add raises ["e","f"] with no "d" in front
            // and leaves nothing behind.
            buffer.Clear();
            buffer.Add( "e\nf\n" );

            Assert.Equal( new[] { new List<string> { "a" } , new List<string> { "bc" } , new List<string> { "e" , "f" } } , raised );
        }

        [Fact]
        public void UnixTimeRoundTrips() {
            var instant = new DateTime( 2020 , 1 , 2 , 3 , 4 , 5 , DateTimeKind.Utc );

            Assert.Equal( 1577934245L , MyTime.ToUnixTime( instant ) );
            // The result is converted to UTC before comparing, so the assertion holds whatever
            // DateTimeKind FromUnixTime returns.
            Assert.Equal( instant , MyTime.FromUnixTime( 1577934245L ).ToUniversalTime() );
        }

        [Fact]
        public void DateTimeParseCarriesHoursPastADay() {
            // Hour 25 on the last day of the month carries into 01:30 of the next day, crossing
            // into the next month.
            Assert.Equal( new DateTime( 2020 , 2 , 1 , 1 , 30 , 0 ) , MyTime.DateTimeParse( "2020/1/31 25:30" ) );
            Assert.Equal( new DateTime( 2021 , 3 , 4 , 5 , 6 , 0 ) , MyTime.DateTimeParse( "2021-03-04 05:06" ) );
            Assert.Throws<ArgumentException>( () => MyTime.DateTimeParse( "no date here" ) );
        }
    }
}
