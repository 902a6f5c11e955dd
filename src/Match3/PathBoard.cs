/*
 * Breadth-first search, over a private copy of the board, for a short run of player moves that
 * produces a match without killing the player. Each queued Node holds a full board snapshot.
 * SearchStep restores one node, tries one direction and queues the result, so a caller can spread
 * the search over many frames. StartSearch must come first, and state reports when a path is found
 * or the queue runs dry.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Match3
{
    public class PathBoard : Board
    {
        public enum State { WAIT, SEARCH, COMPLETE };
        /// <summary>
        /// One search state: a deep copy of the board data, the player position taken from
        /// players[0], the move that led here, the energy left and a link to the parent.
        /// </summary>
        public class Node
        {
            public Node parent;
            public Player.Dir dir;
            /// <summary>
            /// Index into Player.AI_DIRS of the next direction to try from this node.
            /// </summary>
            public int dirCount;
            public int x;
            public int y;
            public BoardData data;
            public int energy;
            public bool dead;

            public Node( BoardData data, int energy, Player.Dir dir, Node parent )
            {
                this.data = data.DeepCopy();
                this.x = data.players[ 0 ] % data.width;
                this.y = data.players[ 0 ] / data.width;
                this.energy = energy;
                this.dir = dir;
                this.parent = parent;
            }
        }

        public Node current;
        public Queue<Node> nodes;
        public List<Node> path;
        public State state;

        public PathBoard( BoardData data ) : base( data, false )
        {
            nodes = new Queue<Node>();

            state = State.WAIT;
        }

        public void StartSearch( Board board, int energy )
        {
            data.SaveStateFromBoard( board );

            Clear();

            nodes.Enqueue( new Node( data, energy, Player.Dir.NONE, null ) );

            state = State.SEARCH;
        }

        public void Clear()
        {
            state = State.WAIT;
            path = null;
            current = null;
            if( nodes.Count > 0 ) nodes.Clear();
        }

        public bool SearchStep()
        {
            if( current == null )
            {
                if( nodes.Count == 0 )
                {
                    state = State.COMPLETE;
                    return true;
                }

                current = nodes.Dequeue();
            }

            // The board is reloaded on every step because the previous Move changed it.
            current.data.LoadStateToBoard( this );

            Player.Dir dir = Player.AI_DIRS[ current.dirCount ];
            Player player = players[ 0 ];
            int oldN = player.coin.n;

            player.Move( dir );

            if( player.coin.n != oldN )
            {
                // The shared data object is reused as scratch. The Node constructor deep-copies
                // it, so the child owns its own snapshot.
                data.SaveStateFromBoard( this );

                // Children are queued only while energy remains. From energy 3, the root's
                // children have 2 and theirs have 1; moves made from those reach 0 and are still
                // checked for a match, but they are never expanded.
                Node child = new Node( data, current.energy - 1, dir, current );

                if( CheckMatch() )
                {
                    if( GetDeathMatch() )
                    {
                        // A deadly match is not a goal, and the child is not queued, so the search
                        // moves on.
                        child.dead = true;
                    }
                    else
                    {
                        // The path is walked from the goal back up and stops before the root. As a
                        // result path[0] is the last move, and the root is left out.
                        path = new List<Node>();

                        while( child.parent != null )
                        {
                            path.Add( child );

                            child = child.parent;
                        }

                        if( path.Count == 0 )
                        {
                            Debug.Log( "0 length board path??" );
                            Debug.Break();
                        }

                        state = State.COMPLETE;
                        return true;
                    }
                        
                } else
                if( child.energy > 0 ) nodes.Enqueue( child );
            }

            // Once all four directions have been tried, the node is dropped and the next one is
            // dequeued.
            current.dirCount++;

            if( current.dirCount >= Player.AI_DIRS.Count ) current = null;

            return false;
        }

        public bool GetDeathMatch()
        {
            // Skull coins caught in a match with no bomb or nuke, whose previous kind had no cage,
            // mark their tile and its neighbours as deadly. The player dies if its own tile ends
            // up marked.
            foreach( Match match in matches )
            {
                if( ( match.coinId & ( Coin.ID.BOMB | Coin.ID.NUKE ) ) == 0 )
                {
                    foreach( Tile tile in match.tiles )
                    {
                        if( tile.coin != null &&
                            ( tile.coin.coinId & Coin.ID.SKULL ) != 0 &&
                            ( tile.coin.prevId & Coin.ID.CAGE ) == 0 )
                        {
                            tile.Death();
                        }
                    }
                }
            }

            return tiles[ players[ 0 ].coin.n ].death > 0;
        }
    }
}
