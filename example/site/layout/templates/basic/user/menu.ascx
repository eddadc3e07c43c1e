<%@ Control Language="C#" %><div class="menu">custom menu</div>
