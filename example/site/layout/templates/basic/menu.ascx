<%@ Control Language="C#" %><div class="menu">basic menu</div>
